/*
 * Job-run-failed notification settings for backup jobs, adding no members beyond the inherited
 * Threshold.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;

namespace Tortevik.SqlBak3.App.Job.Notification.Settings;

public sealed class BackupJobRunFailedNotificationSettings : JobRunFailedNotificationSettings,
    IBackupJobRunFailedNotificationSettings;
