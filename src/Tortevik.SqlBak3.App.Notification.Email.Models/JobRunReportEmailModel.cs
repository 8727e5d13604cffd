/*
 * Adapts a job-run report notification into an email model that exposes the subject, job fields
 * and wrapped log entries to email templates. When there are too many detail items or too many
 * logs, it also builds a plain-text attachment in memory. Attachment building runs from
 * GetAttachmentAsync to WriteTxtAttachmentAsync, which writes a header and then calls the virtual
 * WriteTxtInfoAsync (extended by subclasses) and WriteTxtLogsAsync. Logs are wrapped once on first
 * access and then reused. The generic subclass keeps a typed reference to the same notification
 * model for derived classes.
 */
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.Utils;
using NotificationJobRunReportNotificationModel = Tortevik.SqlBak3.App.Notification.Common.Models.JobRunReportNotificationModel;

namespace Tortevik.SqlBak3.App.Notification.Email.Models;

public abstract class JobRunReportEmailModel : BaseEmailModel
{
    /// <summary>
    /// A log count above this limit, for example 1001 entries, makes IsLogsTruncated true and
    /// triggers the text attachment.
    /// </summary>
    public const int MaxLogsInEmailContent = 1000;
    public const int LogsInEmailContent = 500;

    /// <summary>
    /// DetailsCount comes from the subclass; a count above this limit makes IsDetailsTruncated true
    /// and triggers the text attachment.
    /// </summary>
    public const int MaxDetailsInEmailContent = 1000;
    public const int DetailsInEmailContent = 500;

    private readonly NotificationJobRunReportNotificationModel _notificationModel;

    /// <summary>
    /// Holds the wrapped logs after the first access to Logs.
    /// </summary>
    private IEnumerable<LogItem>? _logs;

    protected JobRunReportEmailModel(NotificationJobRunReportNotificationModel notificationModel)
    {
        _notificationModel = notificationModel;
    }

    public override bool RecipientDepended => false;

    /// <summary>
    /// The success or failure format string is chosen from IsSuccess, and JobName fills its single
    /// placeholder.
    /// </summary>
    public override string Subject => string.Format(IsSuccess ? JobRunReportStrings.Subject_JobRunSuccess1 : JobRunReportStrings.Subject_JobRunFailed1, JobName);

    public string JobName => _notificationModel.JobName;

    public JobTypeEnum JobType => _notificationModel.JobType;

    public string JobTypeName => JobType.GetDisplayName()!;

    public string JobId => _notificationModel.JobId;
    public string JobRunId => _notificationModel.JobRunId;

    public DateTime StartedAt => _notificationModel.StartedAt;
    public DateTime FinishedAt => _notificationModel.FinishedAt;

    public bool IsSuccess => _notificationModel.IsSuccess;

    /// <summary>
    /// The logs are materialised into an array once, so later Count, Any and foreach calls reuse
    /// the same wrappers instead of re-running the projection.
    /// </summary>
    public IEnumerable<LogItem> Logs => _logs ??= _notificationModel.Logs.Select(p => new LogItem(p)).ToArray();

    public abstract int DetailsCount { get; }

    /// <summary>
    /// The comparison is strict, so exactly 1000 details still counts as not truncated.
    /// </summary>
    public bool IsDetailsTruncated => DetailsCount > MaxDetailsInEmailContent;
    public bool IsLogsTruncated => Logs.Count() > MaxLogsInEmailContent;

    /// <summary>
    /// Yields at most one attachment, and nothing at all when GetAttachmentAsync returns null.
    /// </summary>
    protected override async IAsyncEnumerable<Attachment?> DoGetAttachmentsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var attachment = await GetAttachmentAsync(cancellationToken).ConfigureAwait(false);
        if (attachment != null)
            yield return attachment;
    }

    /// <summary>
    /// Returns null unless details or logs exceed their limits, so short reports carry no
    /// attachment.
    /// </summary>
    public async Task<Attachment?> GetAttachmentAsync(CancellationToken cancellationToken)
    {
        if (IsDetailsTruncated || IsLogsTruncated)
        {
            // The stream is disposed here only on failure. On success it passes to the Attachment,
            // and resetting Position to 0 lets that attachment read from the start.
            var txtStream = (Stream)new MemoryStream();
            try
            {
                await WriteTxtAttachmentAsync(txtStream, cancellationToken).ConfigureAwait(false);
                txtStream.Position = 0;
            }
            catch
            {
                txtStream.Dispose();
                throw;
            }

            return new Attachment(txtStream, $"{GetAttachmentFileName()}.txt", "text/plain");
        }

        return null;
    }

    /// <summary>
    /// Uses the job name and StartedAt in the culture's general short date/time format, escaped for
    /// file names. Unlike the text body, this value is not passed through ToTimeZone.
    /// </summary>
    private string GetAttachmentFileName() => FileUtils.EscapeFileName($"{JobName} {StartedAt:g}");

    /// <summary>
    /// Produces the timestamp, level code and message separated by pipes, with hyphens between the
    /// hours, minutes and seconds as well as in the date.
    /// </summary>
    private const string TxtLogLineFormat = "{0:yyyy-MM-dd HH-mm-ss}|{1}|{2}";

    public async Task WriteTxtAttachmentAsync(Stream stream, CancellationToken cancellationToken)
    {
        // Encoding.UTF8 writes a byte-order mark while UTF8Encoding(false) does not, so a mark
        // appears only when the stream starts empty. Reading Length requires a seekable stream. A
        // buffer size of -1 selects the default, and leaveOpen keeps the stream usable after the
        // writer is disposed and flushed.
        var encoding = stream.Length == 0L ? Encoding.UTF8 : new UTF8Encoding(false);
        using var streamWriter = new StreamWriter(stream, encoding, -1, true);

        if (IsSuccess)
        {
            await streamWriter.WriteLineAsync(string.Format(JobRunReportStrings.TXT_JobRunSuccess2, JobTypeName, JobName), cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await streamWriter.WriteLineAsync(string.Format(JobRunReportStrings.TXT_JobRunFailed2, JobTypeName, JobName), cancellationToken).ConfigureAwait(false);
        }

        await streamWriter.WriteLineAsync(string.Format(EmailStrings.AllTimes1, TimeZoneName)).ConfigureAwait(false);
        await streamWriter.WriteLineAsync().ConfigureAwait(false);

        // The output order is the header line, the time-zone note, a blank line, the job info and
        // then the logs.
        await WriteTxtInfoAsync(streamWriter, cancellationToken).ConfigureAwait(false);

        await WriteTxtLogsAsync(streamWriter, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the job name, agent, and start and finish times converted by ToTimeZone. Overrides
    /// call this first and then append their own lines.
    /// </summary>
    protected virtual async Task WriteTxtInfoAsync(StreamWriter streamWriter, CancellationToken cancellationToken)
    {
        await streamWriter.WriteLineAsync(string.Format(JobRunReportStrings.LBL_JobName1, JobTypeName) + ": " + JobName).ConfigureAwait(false);
        await streamWriter.WriteLineAsync(JobRunReportStrings.LBL_AgentName + ": " + AgentName).ConfigureAwait(false);
        await streamWriter.WriteLineAsync($"{JobRunReportStrings.LBL_StartedAt}: {ToTimeZone(StartedAt)}").ConfigureAwait(false);
        await streamWriter.WriteLineAsync($"{JobRunReportStrings.LBL_FinishedAt}: {ToTimeZone(FinishedAt)}").ConfigureAwait(false);
    }

    /// <summary>
    /// Omits the whole log section, heading included, when there are no logs. Every log is written,
    /// not just the number shown in the email body.
    /// </summary>
    protected async Task WriteTxtLogsAsync(StreamWriter streamWriter, CancellationToken cancellationToken)
    {
        if (Logs.Any())
        {
            await streamWriter.WriteLineAsync(cancellationToken).ConfigureAwait(false);
            await streamWriter.WriteLineAsync(JobRunReportStrings.LBL_DetailedLog + ":", cancellationToken).ConfigureAwait(false);
            await streamWriter.WriteLineAsync(cancellationToken).ConfigureAwait(false);

            foreach (var log in Logs)
            {
                // Unmapped levels produce an empty level field, but the pipe separators are still
                // written.
                var level = log.LogLevel switch
                {
                    JobRunLogLevelEnum.Debug => "DBG",
                    JobRunLogLevelEnum.Info => "INF",
                    JobRunLogLevelEnum.Warning => "WRN",
                    JobRunLogLevelEnum.Error => "ERR",
                    _ => string.Empty
                };
                await streamWriter.WriteLineAsync(string.Format(TxtLogLineFormat, ToTimeZone(log.Timestamp), level, log.GetMessage())).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Wraps one notification log entry with level names and colours for templates.
    /// </summary>
    public class LogItem
    {
        private readonly NotificationJobRunReportNotificationModel.LogItem _item;

        public LogItem(NotificationJobRunReportNotificationModel.LogItem item)
        {
            _item = item;
        }

        public DateTime Timestamp => _item.Timestamp;

        public JobRunLogLevelEnum LogLevel => _item.LogLevel;

        /// <summary>
        /// Info has no case of its own and falls through to an empty name.
        /// </summary>
        public string LogLevelName => LogLevel switch
        {
            JobRunLogLevelEnum.Warning => "warning",
            JobRunLogLevelEnum.Debug => "debug",
            JobRunLogLevelEnum.Error => "error",
            _ => string.Empty,
        };

        /// <summary>
        /// Info and any other unlisted level use the body colour.
        /// </summary>
        public string ColorHtml => LogLevel switch
        {
            JobRunLogLevelEnum.Error => TemplateDefs.FailedColor,
            JobRunLogLevelEnum.Warning => TemplateDefs.WarningColor,
            JobRunLogLevelEnum.Debug => TemplateDefs.GrayColor,
            _ => TemplateDefs.BodyColor,
        };

        /// <summary>
        /// Builds an inline CSS declaration of the form color:VALUE; from ColorHtml.
        /// </summary>
        public string ColorStyle => "color:" + ColorHtml + ";";

        public string GetMessage() => _item.GetMessage();
    }
}

/// <summary>
/// Gives derived classes a typed view of the notification model, passed to the base as well, so
/// both fields refer to the same object.
/// </summary>
public abstract class JobRunReportEmailModel<T> : JobRunReportEmailModel where T : NotificationJobRunReportNotificationModel
{
    protected readonly T _notificationModel;

    protected JobRunReportEmailModel(T notificationModel) : base(notificationModel)
    {
        _notificationModel = notificationModel;
    }
}
