/*
 * Abstract base for job-run-failed notification settings: its protected constructor fixes the
 * notification type to JobRunFailed, and it adds an optional Threshold that stays null when unset.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.Common.Notification;

namespace Tortevik.SqlBak3.App.Job.Notification.Settings;

public abstract class JobRunFailedNotificationSettings : AbstractJobNotificationSettings,
    IJobRunFailedNotificationSettings
{
    protected JobRunFailedNotificationSettings() : base(NotificationTypeEnum.JobRunFailed) { }

    ///<see cref="IJobRunFailedNotificationSettings.Threshold"/>
    public int? Threshold { get; init; }
}
