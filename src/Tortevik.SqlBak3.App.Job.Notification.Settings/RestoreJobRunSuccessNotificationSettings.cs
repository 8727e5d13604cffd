/*
 * Job-run-success notification settings for restore jobs; it adds no members, inheriting the
 * JobRunSuccess type.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;

namespace Tortevik.SqlBak3.App.Job.Notification.Settings;

public sealed class RestoreJobRunSuccessNotificationSettings : JobRunSuccessNotificationSettings,
    IRestoreJobRunSuccessNotificationSettings;
