/*
 * Shared event-handler trace fields: the job-run event that triggered it and the handler kind.
 */
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.JobRunTracer.EventHandler;

public interface IEventHandlerTraceInfo : ITraceInfo
{
    JobRunEventTypeEnum EventType { get; }

    EventHandlerTypeEnum EventHandlerType { get; }
}
