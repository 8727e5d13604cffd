/*
 * Contract for sending a notification model over a channel as an asynchronous stream of results.
 * The generic form adds an overload bound to one recipient type, with a result and channel of that
 * same recipient type, while still satisfying the untyped contract.
 */
namespace Tortevik.SqlBak3.App.Notification.Common
{
    public interface INotificationsService
    {
        IAsyncEnumerable<INotificationResult> SendNotificationAsync(
            INotificationChannel notificationChannel,
            Models.BaseNotificationModel model,
            NotificationContext context
        );
    }

    public interface INotificationsService<TRecipient, TResult, TChannel> : INotificationsService
        where TRecipient : INotificationRecipient
        where TResult : INotificationResult<TRecipient>
        where TChannel : INotificationChannel<TRecipient>
    {
        IAsyncEnumerable<TResult> SendNotificationAsync(
            TChannel notificationChannel,
            Models.BaseNotificationModel model,
            NotificationContext context
        );
    }
}
