/*
 * Holds the event type and handler type shared by event handler traces; both must be set at
 * initialization.
 */
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.JobRunTracer.EventHandler;

internal abstract class AbstractEventHandlerTraceInfo : AbstractTraceInfo, IEventHandlerTraceInfo
{
    public required JobRunEventTypeEnum EventType { get; init; }

    public required EventHandlerTypeEnum EventHandlerType { get; init; }
}
