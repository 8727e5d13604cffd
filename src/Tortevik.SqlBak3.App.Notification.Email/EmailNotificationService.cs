/*
 * Sends email notifications. An incoming notification model is mapped to an email model and a
 * template name. Enumerating the returned sequence loads the attachments once and opens one SMTP
 * client. For each recipient it then builds, renders and sends a message and yields a success or
 * failure result. The attachment list and the client belong to that single enumeration and are
 * disposed when it ends. Attachments must be detached from each message before the message is
 * disposed.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.App.Notification.Email.Models;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Utils;

namespace Tortevik.SqlBak3.App.Notification.Email;

internal sealed class EmailNotificationService : AbstractNotificationService<EmailNotificationRecipient, IEmailNotificationResult, IEmailNotificationChannel>, IEmailNotificationService
{
    /// <summary>
    /// Typed as the interface, but the constructor only accepts the concrete EmailMessageRenderer.
    /// </summary>
    private readonly IMessageRenderer _renderer;

    public EmailNotificationService(EmailMessageRenderer renderer, ILogger<EmailNotificationService>? logger = null)
        : base(logger)
    {
        _renderer = renderer;
    }

    /// <summary>
    /// The client is disposed and the exception rethrown if setting credentials fails, so a failed
    /// creation leaves no open client behind.
    /// </summary>
    private SmtpClient CreateSmtpClient(ISmtpSettings smtpSettings)
    {
        Logger?.LogTrace("Creating SMTP client.");
        var smtpClient = new SmtpClient(smtpSettings.Host, smtpSettings.Port)
        {
            EnableSsl = smtpSettings.EnableSsl,
            UseDefaultCredentials = smtpSettings.UseDefaultCredentials,
            DeliveryFormat = SmtpDeliveryFormat.International,
            DeliveryMethod = SmtpDeliveryMethod.Network,
        };
        // Explicit credentials are set only when default credentials are off. Otherwise UserName
        // and Password are ignored.
        if (smtpClient.UseDefaultCredentials == false)
        {
            try
            {
                smtpClient.Credentials = new NetworkCredential(smtpSettings.UserName, smtpSettings.Password);
            }
            catch
            {
                smtpClient.Dispose();

                throw;
            }
        }

        return smtpClient;
    }

    /// <summary>
    /// Logs the failure and rethrows it, so the caller's per-recipient catch turns it into a failed
    /// result.
    /// </summary>
    private async Task SendMailAsync(SmtpClient smtpClient, MailMessage mailMessage, CancellationToken cancellationToken)
    {
        Logger?.LogTrace(message: "Sending mail message.");
        try
        {
            await smtpClient.SendMailAsync(mailMessage, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Logger?.LogError(e, message: "Failed to send mail message.");

            throw;
        }
    }

    /// <summary>
    /// Nothing runs until the returned sequence is enumerated. Each enumeration repeats the
    /// attachment loading and the SMTP client creation.
    /// </summary>
    private IAsyncEnumerable<IEmailNotificationResult> SendNotificationAsync(ISmtpSettings smtpSettings, IEnumerable<EmailNotificationRecipient> recipients, BaseEmailModel emailModel, string templateName, NotificationContext context)
    {
        return SendToRecipientsAsync();

        // Because of EnumeratorCancellation, a token passed through WithCancellation or
        // GetAsyncEnumerator arrives here.
        async IAsyncEnumerable<IEmailNotificationResult> SendToRecipientsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Attachments are loaded once and shared by every recipient. A load failure escapes
            // the enumeration instead of becoming per-recipient results.
            using var attachmentsList = await AttachmentsList.LoadAsync(emailModel, cancellationToken).ConfigureAwait(false);
            // Created after the attachments, so a credential failure also ends the whole
            // enumeration rather than one recipient.
            using var smtpClient = CreateSmtpClient(smtpSettings);
            foreach (var recipient in recipients)
            {
                EmailNotificationResult emailNotificationResult;

                // Any exception from building, rendering or sending marks only this recipient as
                // failed, and the loop moves on. A cancellation thrown inside is recorded the same
                // way.
                try
                {
                    using var mailMessage = new MailMessage
                    {
                        From = smtpSettings.From,
                        IsBodyHtml = true,
                        Subject = emailModel.Subject,
                    };
                    mailMessage.To.Add(recipient);
                    // The body is rendered again for every recipient, even though the model and
                    // template stay the same.
                    mailMessage.Body = await _renderer.RenderMessageAsync(templateName, emailModel, cancellationToken: cancellationToken).ConfigureAwait(false);

                    foreach (var attachment in attachmentsList)
                    {
                        mailMessage.Attachments.Add(attachment);
                    }

                    try
                    {
                        await SendMailAsync(smtpClient, mailMessage, cancellationToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        // The attachments are shared by all recipients: disposing the message must not dispose them.
                        mailMessage.Attachments.Clear();
                    }

                    // Reached only after the send completed without an exception.
                    emailNotificationResult = EmailNotificationResult.GetSuccess(recipient);
                }
                catch (Exception e)
                {
                    emailNotificationResult = EmailNotificationResult.GetFailed(recipient, e);
                }

                // The yield sits outside the try because C# forbids yield return inside a try
                // block that has a catch clause.
                yield return emailNotificationResult;
            }
        }
    }

    /// <summary>
    /// Entry point for a channel of any type. A channel that is not an email channel throws at call
    /// time, before any enumeration.
    /// </summary>
    protected override IAsyncEnumerable<INotificationResult> DoSendNotificationAsync(INotificationChannel notificationChannel, BaseNotificationModel model, NotificationContext context)
        => notificationChannel is IEmailNotificationChannel emailNotificationChannel
            ? DoSendNotificationAsync(emailNotificationChannel, model, context)
            : throw new DevException($"Expected {typeof(IEmailNotificationChannel)}.");

    protected override IAsyncEnumerable<IEmailNotificationResult> DoSendNotificationAsync(IEmailNotificationChannel notificationChannel, BaseNotificationModel model, NotificationContext context)
    {
        // An empty recipient list returns an empty sequence without loading attachments or
        // connecting to SMTP.
        if (notificationChannel.Recipients.Any())
        {
            // Each supported model type picks its own email model and template name. All of them
            // get the same product and agent fields from the context. The first cast to
            // BaseEmailModel gives the tuple a common element type. An unsupported model throws
            // NotImplementedException right away.
            var (emailModel, templateName) = model switch
            {
                TestNotificationModel x => (
                    (BaseEmailModel)new TestEmailModel(x)
                    {
                        ProductName = context.AppInfo.ProductName,
                        AgentId = context.AppInfo.AgentId,
                        AgentName = context.AppInfo.AgentName,
                        UrlBuilder = context.AppInfo.UrlBuilder
                    },
                    "TestEmail"
                ),
                BackupJobRunReportNotificationModel x => (
                    new BackupJobRunReportEmailModel(x)
                    {
                        ProductName = context.AppInfo.ProductName,
                        AgentId = context.AppInfo.AgentId,
                        AgentName = context.AppInfo.AgentName,
                        UrlBuilder = context.AppInfo.UrlBuilder
                    },
                    "BackupJobRunReportEmail"
                ),
                RestoreJobRunReportNotificationModel x => (
                    new RestoreJobRunReportEmailModel(x)
                    {
                        ProductName = context.AppInfo.ProductName,
                        AgentId = context.AppInfo.AgentId,
                        AgentName = context.AppInfo.AgentName,
                        UrlBuilder = context.AppInfo.UrlBuilder
                    },
                    "RestoreJobRunReportEmail"
                ),
                MaintenanceJobRunReportNotificationModel x => (
                    new MaintenanceJobRunReportEmailModel(x)
                    {
                        ProductName = context.AppInfo.ProductName,
                        AgentId = context.AppInfo.AgentId,
                        AgentName = context.AppInfo.AgentName,
                        UrlBuilder = context.AppInfo.UrlBuilder
                    },
                    "MaintenanceJobRunReportEmail"
                ),
                JobRunsTooLongNotificationModel x => (
                    new JobRunsTooLongEmailModel(x)
                    {
                        ProductName = context.AppInfo.ProductName,
                        AgentId = context.AppInfo.AgentId,
                        AgentName = context.AppInfo.AgentName,
                        UrlBuilder = context.AppInfo.UrlBuilder
                    },
                    "JobRunsTooLongEmail"
                ),
                _ => throw new NotImplementedException()
            };

            return SendNotificationAsync(notificationChannel.SmtpSettings, notificationChannel.Recipients, emailModel, templateName, context);
        }

        return AsyncEnumerable.Empty<IEmailNotificationResult>();
    }

    /// <summary>
    /// Per-recipient outcome that is yielded to callers. ErrorMessage is null on success.
    /// </summary>
    private class EmailNotificationResult : IEmailNotificationResult
    {
        public required EmailNotificationRecipient Recipient { get; set; }

        public bool IsSuccess { get; set; }

        public string? ErrorMessage { get; set; }

        public static EmailNotificationResult GetSuccess(EmailNotificationRecipient recipient)
            => new()
            {
                Recipient = recipient,
                IsSuccess = true,
                ErrorMessage = null
            };

        /// <summary>
        /// The message text comes from GetFullMessage with " &gt; " as the separator.
        /// </summary>
        public static EmailNotificationResult GetFailed(EmailNotificationRecipient recipient, Exception e)
            => new()
            {
                Recipient = recipient,
                IsSuccess = false,
                ErrorMessage = e.GetFullMessage(" > ")
            };
    }

    /// <summary>
    /// Owns the loaded attachments. Disposing the list disposes every attachment in it.
    /// </summary>
    private class AttachmentsList : List<Attachment>, IDisposable
    {
        /// <summary>
        /// Each attachment is either kept as it is or replaced by its compressed version. If any
        /// step fails, everything loaded so far is disposed before the exception is rethrown.
        /// </summary>
        public static async Task<AttachmentsList> LoadAsync(BaseEmailModel emailModel, CancellationToken cancellationToken)
        {
            var result = new AttachmentsList();
            try
            {
                await foreach (var attachment in emailModel.GetAttachmentsAsync().WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    try
                    {
                        var compressed = await Utils.CompressIfNeededAsync(attachment, cancellationToken).ConfigureAwait(false);
                        // A null result means no compression was done, so the original is kept.
                        if (compressed == null)
                        {
                            result.Add(attachment);
                        }
                        else
                        {
                            result.Add(compressed);
                            // The compressed copy replaces the original, which is then no longer
                            // needed.
                            attachment.Dispose();
                        }
                    }
                    catch
                    {
                        // The current attachment is not yet owned by the list, so the list's own
                        // cleanup would not release it.
                        attachment.Dispose();
                        throw;
                    }
                }
            }
            catch
            {
                result.Dispose();
                throw;
            }

            return result;
        }

        public void Dispose()
        {
            // The list is emptied before the items are disposed, so a second Dispose call finds
            // nothing to dispose.
            var attachmentsArray = ToArray();
            Clear();
            foreach (var attachment in attachmentsArray)
            {
                attachment.Dispose();
            }
        }
    }
}
