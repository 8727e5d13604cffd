/*
 * Job-run-success notification settings for maintenance jobs; it adds no members, inheriting the
 * JobRunSuccess type.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;

namespace Tortevik.SqlBak3.App.Job.Notification.Settings;

public sealed class MaintenanceJobRunSuccessNotificationSettings : JobRunSuccessNotificationSettings,
    IMaintenanceJobRunSuccessNotificationSettings;
