/*
 * Declares the job-run tracing steps that job-specific tracers such as IBackupJobRunTracer build
 * on: start and finish of a run, notifications and event handlers. Each start or enqueue call
 * returns a record that the later calls for the same item take, so calls for an item must follow
 * its start.
 */
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
using Tortevik.SqlBak3.App.JobRunTracer.Notification;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Notification;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.SqlBak3.App.JobRunTracer;

public interface IJobRunTracer
{
    Task<IJobRunTraceInfo> LoadJobRunTraceInfoAsync(String jobRunId, CancellationToken cancellationToken = default);

    Task<IJobRunTraceInfo> TraceJobRunStartedAsync(String jobId, String jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken = default);

    /// <summary>
    /// isSuccess is optional and nullable, so a run can be closed with a finish time and no
    /// outcome.
    /// </summary>
    Task TraceJobRunFinishedAsync(IJobRunTraceInfo jobRunTraceInfo, DateTime finishedAt, Boolean? isSuccess = default, CancellationToken cancellationToken = default);

    // Notification

    Task<INotificationTraceInfo> TraceNotificationEnqueuedAsync(IJobRunTraceInfo jobRunTraceInfo, NotificationTypeEnum notificationType, String uniqueChannelId, INotificationRecipient recipient, DateTime enqueuedAt, CancellationToken cancellationToken = default);

    /// <summary>
    /// Notifications pass three stages, enqueued, started and finished; this call takes the record
    /// returned by TraceNotificationEnqueuedAsync.
    /// </summary>
    Task TraceNotificationStartedAsync(INotificationTraceInfo notificationTraceInfo, DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceNotificationFinishedAsync(INotificationTraceInfo notificationTraceInfo, DateTime finishedAt, Boolean isSuccess, String? errorMessage = default, CancellationToken cancellationToken = default);

    // Event Handler

    Task<IJobEventHandlerTraceInfo> TraceEventHandlerStartedAsync(IJobRunTraceInfo jobRunTraceInfo, JobRunEventTypeEnum eventType, EventHandlerTypeEnum eventHandlerType, DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceEventHandlerFinishedAsync(IJobEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt, Boolean isSuccess, CancellationToken cancellationToken = default);
}
