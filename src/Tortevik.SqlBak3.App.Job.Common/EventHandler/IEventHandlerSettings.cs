using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Job.Common.EventHandler;

/// <summary>
/// A script run on an event of a job run.
/// </summary>
public interface IEventHandlerSettings
{
    EventHandlerTypeEnum EventHandlerType { get; }

    JobRunEventTypeEnum EventType { get; }

    bool ContinueOnError { get; }

    string Text { get; }
}

public abstract class AbstractEventHandlerSettings(EventHandlerTypeEnum eventHandlerType, JobRunEventTypeEnum eventType) : IEventHandlerSettings
{
    public EventHandlerTypeEnum EventHandlerType { get; } = eventHandlerType;

    public JobRunEventTypeEnum EventType { get; } = eventType;

    public bool ContinueOnError { get; init; } = EventHandlerDefaults.ContinueOnError;

    public required string Text { get; init; }
}

/// <summary>
/// A script that the source itself runs (e.g. SQL).
/// </summary>
public abstract class AbstractSourceScriptEventHandlerSettings(JobRunEventTypeEnum eventType)
    : AbstractEventHandlerSettings(EventHandlerTypeEnum.SourceScript, eventType)
{
    /// <summary>
    /// Seconds; 0 means no limit.
    /// </summary>
    public int Timeout { get; init; } = EventHandlerDefaults.Timeout;
}
