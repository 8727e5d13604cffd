using Tortevik.SqlBak3.App.Job.Common.EventHandler;

namespace Tortevik.SqlBak3.App.Job.Common;

/// <summary>
/// An event handler run right after the job has started.
/// </summary>
public interface IAfterJobStartedEventHandlerSettings : IEventHandlerSettings;

/// <summary>
/// An event handler run right before the job finishes.
/// </summary>
public interface IBeforeJobFinishedEventHandlerSettings : IEventHandlerSettings;
