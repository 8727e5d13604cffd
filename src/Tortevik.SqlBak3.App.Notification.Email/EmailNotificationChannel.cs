/*
 * Holds the SMTP settings and the addresses that one email notification goes to. The constructor
 * wraps each given MailAddress as an EmailNotificationRecipient once and stores the results in an
 * array. Every enumeration of Recipients therefore sees the same instances.
 */
using System.Net.Mail;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.Notification.Email;

public class EmailNotificationChannel : IEmailNotificationChannel
{
    public EmailNotificationChannel(
        ISmtpSettings smtpSettings,
        IEnumerable<MailAddress> emailAddresses
    )
    {
        SmtpSettings = smtpSettings;
        Recipients = emailAddresses.Select(p => new EmailNotificationRecipient(p)).ToArray();
    }

    public ISmtpSettings SmtpSettings { get; }

    public IEnumerable<EmailNotificationRecipient> Recipients { get; }

    /// <summary>
    /// Null keeps the current recipients. Otherwise each given recipient is cast to MailAddress,
    /// which an EmailNotificationRecipient is, and rewrapped as a new recipient.
    /// </summary>
    public INotificationChannel Clone(IEnumerable<INotificationRecipient>? recipients)
        => recipients == null
            ? new EmailNotificationChannel(SmtpSettings, Recipients)
            : new EmailNotificationChannel(SmtpSettings, recipients.Cast<MailAddress>());
}
