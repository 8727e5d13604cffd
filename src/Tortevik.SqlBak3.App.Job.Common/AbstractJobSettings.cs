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

    public string? JobId { get; init; }

    public string? JobName { get; init; }

    public string? WorkingFolder { get; init; }

    public IJobRunSuccessNotificationSettings? SuccessNotification { get; init; }

    public IJobRunFailedNotificationSettings? FailureNotification { get; init; }

    public IEnumerable<IAfterJobStartedEventHandlerSettings> AfterJobStartedEventHandlers { get; init; } = [];

    public IEnumerable<IBeforeJobFinishedEventHandlerSettings> BeforeJobFinishedEventHandlers { get; init; } = [];

    public abstract IJobSchedule? GetSchedule();
}
