/*
 * Gives the job engine what every job type shares: identity, working folder, notifications,
 * job-level event handlers and an optional schedule. Type-specific interfaces, such as the backup
 * and restore job settings, extend it.
 */
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.App.Job.Common.Schedule;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Job.Common;

/// <summary>
/// The settings of one job, as the job engine runs it.
/// </summary>
public interface IJobSettings
{
    string? JobId { get; }

    string? JobName { get; }

    string? WorkingFolder { get; }

    JobTypeEnum JobType { get; }

    IJobRunSuccessNotificationSettings? SuccessNotification { get; }

    IJobRunFailedNotificationSettings? FailureNotification { get; }

    IEnumerable<IAfterJobStartedEventHandlerSettings> AfterJobStartedEventHandlers { get; }

    IEnumerable<IBeforeJobFinishedEventHandlerSettings> BeforeJobFinishedEventHandlers { get; }

    IJobSchedule? GetSchedule();
}
