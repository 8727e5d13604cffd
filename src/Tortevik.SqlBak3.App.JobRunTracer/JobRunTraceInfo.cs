/*
 * Per-run trace record keyed by JobRunId, which also serves as its TraceId. It keeps the run's
 * notification and event handler traces in mutable internal lists. The interface exposes them only
 * as sequences, through explicit implementation.
 */
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
using Tortevik.SqlBak3.App.JobRunTracer.Notification;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.JobRunTracer;

internal abstract class JobRunTraceInfo : AbstractTraceInfo, IJobRunTraceInfo
{
    protected JobRunTraceInfo(string jobId, string jobRunId)
    {
        Notifications = [];
        EventHandlers = [];
        JobId = jobId;
        JobRunId = jobRunId;
    }

    public string JobId { get; }

    public string JobRunId { get; }

    public override string TraceId => JobRunId;

    public required JobStartModeEnum StartMode { get; init; }

    internal List<NotificationTraceInfo> Notifications { get; }
    internal List<JobEventHandlerTraceInfo> EventHandlers { get; }

    IEnumerable<INotificationTraceInfo> IJobRunTraceInfo.Notifications => Notifications;
    IEnumerable<IJobEventHandlerTraceInfo> IJobRunTraceInfo.EventHandlers => EventHandlers;
}
