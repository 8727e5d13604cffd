/*
 * Base of the concrete job settings. The job type is set once by the subclass's constructor and
 * cannot change, while the id, name, working folder, notifications and job-level event handlers
 * can be set afterwards.
 */
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.App.Job.Common.Schedule;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Job.Common;

public abstract class AbstractJobSettings : IJobSettings
{
    protected AbstractJobSettings(JobTypeEnum jobType)
    {
        JobType = jobType;
    }

    public JobTypeEnum JobType { get; }

    public string? JobId { get; set; }

    public string? JobName { get; set; }

    public string? WorkingFolder { get; set; }

    public IJobRunSuccessNotificationSettings? SuccessNotification { get; set; }

    public IJobRunFailedNotificationSettings? FailureNotification { get; set; }

    /// <summary>
    /// Both handler lists default to empty rather than null, so callers can enumerate them without
    /// a null check.
    /// </summary>
    public IEnumerable<IAfterJobStartedEventHandlerSettings> AfterJobStartedEventHandlers { get; set; } = [];

    public IEnumerable<IBeforeJobFinishedEventHandlerSettings> BeforeJobFinishedEventHandlers { get; set; } = [];

    public abstract IJobSchedule? GetSchedule();
}
