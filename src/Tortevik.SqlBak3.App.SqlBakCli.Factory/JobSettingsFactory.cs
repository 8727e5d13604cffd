/*
 * Converts the deserialized job file objects into the settings types the job engine uses. FromDc
 * picks the job kind from the object's runtime type and converts sources, storages and compression
 * with their own FromDc extensions. It then copies the fields common to every job and builds the
 * notification and event-handler settings. Required lists are read with the null-forgiving
 * operator, so a null Sources or Storages fails with a NullReferenceException, and cases outside
 * the known types throw DevException.
 */
using System.Net.Mail;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Job.Backup.Settings;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.EventHandler;
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.App.Job.Maintenance.Settings;
using Tortevik.SqlBak3.App.Job.Notification.Settings;
using Tortevik.SqlBak3.App.Job.Restore.Settings;
using Tortevik.SqlBak3.App.SqlBakCli.DC;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Notification;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;
using Tortevik.SqlBak3.Common.Jobs;
using static Tortevik.SqlBak3.Common.Backup.BackupDefaults.BackupJobDefaults.NotificationDefaults;

namespace Tortevik.SqlBak3.App.SqlBakCli.Factory;

/// <summary>
/// Turns a validated job file into the settings that the job engine runs.
/// </summary>
internal static class JobSettingsFactory
{
    /// <summary>
    /// Compares exact types only, so a subclass of one of these three types throws DevException.
    /// </summary>
    public static JobTypeEnum GetJobType(Type dcType)
    {
        if (dcType == typeof(BackupJobSettingsDc)) return JobTypeEnum.Backup;
        if (dcType == typeof(RestoreJobSettingsDc)) return JobTypeEnum.Restore;
        if (dcType == typeof(MaintenanceJobSettingsDc)) return JobTypeEnum.Maintenance;
        throw new DevException($"Unknown job settings type \"{dcType}\".");
    }

    public static IJobSettings FromDc(this AbstractJobSettingsDc dc)
    {
        // The type patterns also match subclasses, and the first matching arm wins. Maintenance
        // jobs carry sources only, with no storages or compression.
        AbstractJobSettings settings = dc switch
        {
            BackupJobSettingsDc backup => new BackupJobSettings
            {
                Sources = backup.Sources!.Select(p => p.FromDc()).ToArray(),
                Storages = backup.Storages!.Select(p => p.FromDc()).ToArray(),
                CompressionSettings = backup.Compression!.FromDc(),
            },
            RestoreJobSettingsDc restore => new RestoreJobSettings
            {
                Sources = restore.Sources!.Select(p => p.FromDc()).ToArray(),
                Storages = restore.Storages!.Select(p => p.FromDc()).ToArray(),
                DecompressionSettings = restore.Decompression!.FromDc(),
            },
            MaintenanceJobSettingsDc maintenance => new MaintenanceJobSettings
            {
                Sources = maintenance.Sources!.Select(p => p.FromDc()).ToArray(),
            },
            _ => throw new DevException($"Can't convert {dc.GetType()} to job settings."),
        };
        // These fields exist on every job kind, so they are set once on the base type after the
        // switch.
        settings.JobId = dc.JobId;
        settings.JobName = dc.CustomName;
        settings.WorkingFolder = dc.WorkingFolder;
        // A missing notification stays null. dc.JobType, not the class matched above, selects
        // which notification type is built.
        settings.SuccessNotification = dc.SuccessNotification == null ? null : GetSuccessNotification(dc.JobType, dc.SuccessNotification);
        settings.FailureNotification = dc.FailureNotification == null ? null : GetFailureNotification(dc.JobType, dc.FailureNotification);
        // A missing list becomes an empty array. Each entry keeps its continue_on_error flag and
        // becomes a shell-script handler, and a source-script entry throws in GetShellScriptText.
        settings.AfterJobStartedEventHandlers = (dc.AfterJobStartedEventHandlers ?? [])
            .Select(p => new ShellScriptAfterJobStartedEventHandlerSettings { ContinueOnError = p.ContinueOnError, Text = GetShellScriptText(p) }).ToArray();
        settings.BeforeJobFinishedEventHandlers = (dc.BeforeJobFinishedEventHandlers ?? [])
            .Select(p => new ShellScriptBeforeJobFinishedEventHandlerSettings { ContinueOnError = p.ContinueOnError, Text = GetShellScriptText(p) }).ToArray();
        return settings;
    }

    // Validation lets only shell scripts run on the job's own events: there is no source to run a source script.
    private static string GetShellScriptText(AbstractEventHandlerSettingsDc dc) => dc is ShellScriptEventHandlerSettingsDc
        ? dc.Text ?? throw new DevException("Script text is null.")
        : throw new DevException($"Unsupported event handler type \"{dc.GetType()}\".");

    /// <summary>
    /// Only backup notices carry the skip flags, and an unset flag falls back to the job-run
    /// success default. Any type other than Backup or Restore, including Maintenance, gets the
    /// maintenance settings.
    /// </summary>
    private static IJobRunSuccessNotificationSettings GetSuccessNotification(JobTypeEnum jobType, NotificationSettingsDc dc) => jobType switch
    {
        JobTypeEnum.Backup => new BackupJobRunSuccessNotificationSettings
        {
            Channels = GetChannels(dc).ToArray(),
            SkipDifferential = dc.SkipDifferential ?? JobRunSuccessDefaults.SkipDifferential,
            SkipIncremental = dc.SkipIncremental ?? JobRunSuccessDefaults.SkipIncremental,
        },
        JobTypeEnum.Restore => new RestoreJobRunSuccessNotificationSettings { Channels = GetChannels(dc).ToArray() },
        _ => new MaintenanceJobRunSuccessNotificationSettings { Channels = GetChannels(dc).ToArray() },
    };

    /// <summary>
    /// Threshold is passed on as it is, so a null threshold stays null for every job type.
    /// </summary>
    private static IJobRunFailedNotificationSettings GetFailureNotification(JobTypeEnum jobType, NotificationSettingsDc dc) => jobType switch
    {
        JobTypeEnum.Backup => new BackupJobRunFailedNotificationSettings { Channels = GetChannels(dc).ToArray(), Threshold = dc.Threshold },
        JobTypeEnum.Restore => new RestoreJobRunFailedNotificationSettings { Channels = GetChannels(dc).ToArray(), Threshold = dc.Threshold },
        _ => new MaintenanceJobRunFailedNotificationSettings { Channels = GetChannels(dc).ToArray(), Threshold = dc.Threshold },
    };

    /// <summary>
    /// Yields at most two channels, e-mail first, then Slack. An empty address array adds no e-mail
    /// channel, and each address is parsed by MailAddress, which throws FormatException on a
    /// malformed one. A Slack URL with null channels still adds a Slack channel.
    /// </summary>
    private static IEnumerable<AbstractJobNotificationChannelSettings> GetChannels(NotificationSettingsDc dc)
    {
        if (dc.MailAddresses?.Length > 0)
        {
            yield return new JobEmailNotificationChannelSettings { MailAddresses = dc.MailAddresses.Select(p => new MailAddress(p)).ToArray() };
        }
        if (dc.SlackWebhookUrl != null)
        {
            yield return new JobSlackNotificationChannelSettings { WebhookUrl = dc.SlackWebhookUrl, Channels = dc.SlackChannels };
        }
    }
}
