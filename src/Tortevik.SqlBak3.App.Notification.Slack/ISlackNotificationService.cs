/*
 * Binds the common notification service contract to Slack recipients, results and channels, so the
 * service can be resolved by its own interface.
 */
using Tortevik.SqlBak3.App.Notification.Common;

namespace Tortevik.SqlBak3.App.Notification.Slack;

public interface ISlackNotificationService : INotificationsService<SlackNotificationRecipient, ISlackNotificationResult, ISlackNotificationChannel>
{
}
