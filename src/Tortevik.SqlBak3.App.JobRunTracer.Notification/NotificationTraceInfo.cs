/*
 * Holds one notification's trace inside a job run. The constructor links it to the run and appends
 * it to the run's Notifications list. The required properties are fixed at creation, and the
 * delivery fields stay null until code in the same assembly sets them.
 */
using System;
using Tortevik.SqlBak3.Common.Notification;
using Tortevik.SqlBak3.App.Notification.Common;


namespace Tortevik.SqlBak3.App.JobRunTracer.Notification;


internal class NotificationTraceInfo: INotificationTraceInfo
{
    public NotificationTraceInfo(JobRunTraceInfo jobRun)
    {
        JobRun = jobRun;
        jobRun.Notifications.Add(this);
    }


    IJobRunTraceInfo? INotificationTraceInfo.JobRun => JobRun;
    string IHasTraceId.TraceId => string.Empty;


    public required string NotificationChannelId { get; init; }
    public required NotificationTypeEnum NotificationType { get; init; }
    public required INotificationRecipient Recipient { get; init; }
    public required DateTime EnqueuedAt { get; init; }
    public DateTime? StartedAt { get; internal set; }
    public DateTime? FinishedAt { get; internal set; }
    public bool? IsSuccess { get; internal set; }
    public string? ErrorMessage { get; internal set; }


    internal JobRunTraceInfo? JobRun { get; }
}
