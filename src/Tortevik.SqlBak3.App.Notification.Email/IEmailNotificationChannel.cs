/*
 * Defines an email notification channel that also exposes its SMTP settings.
 */
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.Notification.Email;

public interface IEmailNotificationChannel : INotificationChannel<EmailNotificationRecipient>
{
    ISmtpSettings SmtpSettings { get; }
}
