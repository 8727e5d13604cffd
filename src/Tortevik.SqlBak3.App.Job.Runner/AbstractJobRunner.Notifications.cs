/*
 * Chooses and sends the job-run report notification once a run has ended. The success or failure
 * notification is picked from the run's outcome; a failure notification goes out only when enough
 * failed runs have been counted. Each channel is then handled in turn. Its recipients are traced
 * as enqueued before anything can fail, then all are traced as started, then each is traced as
 * finished as results stream back. An error in one channel finishes that channel's unfinished
 * recipient traces as failed, and the next channel still runs. The method relies on JobRun,
 * Tracer, JobRunLogger and JobName, which RunAsync sets beforehand.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.JobRunTracer.Notification;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Email;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Job.Runner;

public abstract partial class AbstractJobRunner<TTracer, TJobRun>
{
    /// <summary>
    /// Sends the success notification of a successful run, unless the run made only differential or incremental backups and
    /// <c>skip_differential</c> / <c>skip_incremental</c> skip those, or the failure notification of a failed run once the job
    /// has failed <c>threshold</c> times in a row. The result for each recipient goes into the run's trace.
    /// </summary>
    private async Task SendNotificationsAsync(IJobSettings jobSettings, IJobRunParams jobRunParams, bool isSuccess, CancellationToken cancellationToken)
    {
        // Null when the job has no failure notification, or when the notification sets no
        // threshold.
        int? threshold = jobSettings.FailureNotification?.Threshold;
        // FailedJobRuns is queried only when the threshold is above 1. A null threshold makes the
        // comparison false, so the count is taken as 1. The key is the job id, else the settings
        // file path, else the job name.
        int failedRuns = threshold > 1
            ? await ServiceProvider.GetRequiredService<FailedJobRuns>().CountAsync(jobSettings.JobId ?? jobRunParams.JobSettingsFilePath ?? JobName, isSuccess, cancellationToken).ConfigureAwait(false)
            : 1;
        // A failure notification needs failedRuns to reach the threshold, with 1 when none is set.
        // For example, with a threshold of 3, a count of 2 sends nothing and a count of 3 sends
        // it.
        IJobNotificationSettings? notification = isSuccess
            ? IsSkipped(jobSettings.SuccessNotification) ? null : jobSettings.SuccessNotification
            : failedRuns >= (threshold ?? 1) ? jobSettings.FailureNotification : null;
        // Nothing is sent when the settings have no notification, the success notification is
        // skipped, or the threshold is not reached.
        if (notification == null)
        {
            return;
        }

        // Only an AbstractJobSettings instance can be renamed here. The change is made on the
        // settings object itself, so the report model built next sees the name.
        if (jobSettings is AbstractJobSettings { JobName: null } settings)
        {
            settings.JobName = JobName; // the report names a job without a name as the log does: by its id or file name
        }
        // The model is built once, before the channel loop, and every channel sends this same
        // model.
        var model = ServiceProvider.GetRequiredService<INotificationModelsFactory>().GetJobRunReportNotificationModel(jobSettings, JobRun, JobRunLogger.GetLogRecords());
        var context = new NotificationContext { AppInfo = ServiceProvider.GetRequiredService<ISqlBakAppInfo>() };
        // The index makes the channel id in the trace the channel type followed by its position.
        // Two channels of the same type therefore stay apart.
        foreach (var (channelSettings, index) in notification.Channels.Select((p, i) => (p, i)))
        {
            string transport = JobRunLoggerUtils.ToEnumDisplayNameParameterValue(channelSettings.NotificationChannelType);
            // The list is declared outside the try so the catch can still finish the traces that
            // were already made.
            var traces = new List<INotificationTraceInfo>();
            try
            {
                var channel = ServiceProvider.GetRequiredService<INotificationChannelFactory>().CreateNotificationChannel(channelSettings);
                foreach (var recipient in channel.GetRecipients())
                {
                    // Every recipient is traced before the SMTP check below, so that failure still
                    // shows up once per recipient.
                    traces.Add(await Tracer.TraceNotificationEnqueuedAsync(JobRun, notification.NotificationType, $"{channelSettings.NotificationChannelType}{index}", recipient, DateTime.UtcNow, cancellationToken).ConfigureAwait(false));
                }
                // An email channel without SMTP settings throws here, after the traces exist. The
                // catch then finishes each of them as failed.
                if (channel is IEmailNotificationChannel { SmtpSettings: null })
                {
                    throw new InvalidOperationException("No SMTP server is set in the app settings.");
                }
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "NotificationQueuedI2", ("type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(notification.NotificationType)), ("transport", transport), cancellationToken).ConfigureAwait(false);
                foreach (var trace in traces)
                {
                    // All recipients are marked started before sending begins; results may then
                    // arrive in any order.
                    await Tracer.TraceNotificationStartedAsync(trace, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
                }
                await foreach (var result in ServiceProvider.GetRequiredService<INotificationsService>().SendNotificationAsync(channel, model, context).WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    // The match is the first unfinished trace of that recipient, so a recipient
                    // listed twice takes its results in order. First throws when nothing matches,
                    // and that throw lands in the catch below like a send failure.
                    var trace = traces.First(p => p.FinishedAt == null && p.Recipient.Equals(result.GetRecipient()));
                    await Tracer.TraceNotificationFinishedAsync(trace, DateTime.UtcNow, result.IsSuccess, result.ErrorMessage, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (!e.IsCancellationException(cancellationToken))
            {
                Logger.LogError(e, "Can't send the {transport} notification.", transport);
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "NotificationPrepareE2", ("job-name", JobName), ("transport", transport), ("error", e.Message), cancellationToken).ConfigureAwait(false);
                foreach (var trace in traces.Where(p => p.FinishedAt == null))
                {
                    // A trace has to be started before it is finished. Recipients that failed
                    // before the start loop get their start now.
                    if (trace.StartedAt == null)
                    {
                        await Tracer.TraceNotificationStartedAsync(trace, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
                    }
                    await Tracer.TraceNotificationFinishedAsync(trace, DateTime.UtcNow, false, e.Message, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Skips only when every backup of the run is of a kind the settings skip. For example,
    /// differential backups alone with skip_differential give true; one differential plus one full
    /// gives false. The actual backup type is used when it is known, otherwise the requested one.
    /// </summary>
    private bool IsSkipped(IJobRunSuccessNotificationSettings? notification)
    {
        // Without backup-specific settings, without a backup run, or without any backups, nothing
        // is skipped.
        if (notification is not IBackupJobRunSuccessNotificationSettings settings || JobRun is not IBackupJobRunTraceInfo jobRun || !jobRun.Backups.Any())
        {
            return false;
        }
        return jobRun.Backups.Select(p => (p.BackupType ?? p.RequestedBackupType).GetBackupKind())
            .All(p => (p == BackupKindEnum.Differential && settings.SkipDifferential) || (p == BackupKindEnum.Incremental && settings.SkipIncremental));
    }
}
