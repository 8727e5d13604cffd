/*
 * Marker interface for an email notification result, typed to email recipients.
 */
using Tortevik.SqlBak3.App.Notification.Common;

namespace Tortevik.SqlBak3.App.Notification.Email;

public interface IEmailNotificationResult : INotificationResult<EmailNotificationRecipient>
{
}
