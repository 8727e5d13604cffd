/*
 * A notification channel whose recipients are Slack recipients, together with the incoming webhook
 * URL they are posted through.
 */
using Tortevik.SqlBak3.App.Notification.Common;

namespace Tortevik.SqlBak3.App.Notification.Slack;

public interface ISlackNotificationChannel : INotificationChannel<SlackNotificationRecipient>
{
	string WebhookUrl { get; }
}
