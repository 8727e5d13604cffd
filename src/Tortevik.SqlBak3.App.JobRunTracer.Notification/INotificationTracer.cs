/*
 * Describes one notification sent for a job run: its channel, type, recipient, timing and outcome.
 */
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Notification;

namespace Tortevik.SqlBak3.App.JobRunTracer.Notification;

public interface INotificationTraceInfo : IHasTraceId
{
    IJobRunTraceInfo JobRun { get; }

    string NotificationChannelId { get; }
    NotificationTypeEnum NotificationType { get; }
    INotificationRecipient Recipient { get; }

    DateTime EnqueuedAt { get; }
    /// <summary>
    /// The enqueue time is always present, while the start time, finish time, success flag and
    /// error message are nullable and may be absent.
    /// </summary>
    DateTime? StartedAt { get; }
    DateTime? FinishedAt { get; }

    bool? IsSuccess { get; }
    string? ErrorMessage { get; }
}
