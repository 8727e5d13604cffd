/*
 * Settings for the job-runs-too-long notification: the constructor fixes the type to
 * JobRunsTooLong, and ExpectedDuration is an init-only integer that stays zero when not given.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.Common.Notification;

namespace Tortevik.SqlBak3.App.Job.Notification.Settings;

public class JobRunsTooLongNotificationSettings : AbstractJobNotificationSettings, IJobRunsTooLongNotificationSettings
{
    public JobRunsTooLongNotificationSettings() : base(NotificationTypeEnum.JobRunsTooLong) { }

    public int ExpectedDuration { get; init; }
}
