/*
 * Job-run-success notification settings for backup jobs; adds init-only flags SkipDifferential and
 * SkipIncremental, which stay false when not set.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;

namespace Tortevik.SqlBak3.App.Job.Notification.Settings;

public sealed class BackupJobRunSuccessNotificationSettings : JobRunSuccessNotificationSettings,
    IBackupJobRunSuccessNotificationSettings
{
    ///<inheritdoc />
    public bool SkipDifferential { get; init; }

    ///<inheritdoc />
    public bool SkipIncremental { get; init; }
}
