/*
 * Template bases for notification services: each public SendNotificationAsync is virtual and only
 * forwards to a protected abstract DoSendNotificationAsync. Derived services put the sending logic
 * in the Do methods and may override the public entry to wrap it. The generic base adds an
 * overload typed to one recipient, result and channel family, alongside the untyped one inherited
 * from the non-generic base.
 */
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.Notification.Common
{
    public abstract class AbstractNotificationService : INotificationsService
    {
        protected ILogger Logger { get; }

        protected AbstractNotificationService(ILogger logger)
        {
            Logger = logger;
        }

        public virtual IAsyncEnumerable<INotificationResult> SendNotificationAsync(
            INotificationChannel notificationChannel,
            Models.BaseNotificationModel model,
            NotificationContext context
        )
            => DoSendNotificationAsync(notificationChannel, model, context);

        protected abstract IAsyncEnumerable<INotificationResult> DoSendNotificationAsync(
            INotificationChannel notificationChannel,
            Models.BaseNotificationModel model,
            NotificationContext context
        );
    }

    /// <summary>
    /// A concrete subclass must implement both abstract DoSendNotificationAsync methods, the
    /// untyped one and the typed one, since this class overrides neither. Overload resolution picks
    /// the typed entry only when the argument is statically a TChannel.
    /// </summary>
    public abstract class AbstractNotificationService<TRecipient, TResult, TChannel> : AbstractNotificationService,
        INotificationsService<TRecipient, TResult, TChannel>
        where TRecipient : INotificationRecipient
        where TResult : INotificationResult<TRecipient>
        where TChannel : INotificationChannel<TRecipient>
    {
        protected AbstractNotificationService(ILogger logger) : base(logger)
        {
        }

        public virtual IAsyncEnumerable<TResult> SendNotificationAsync(
            TChannel notificationChannel,
            Models.BaseNotificationModel model,
            NotificationContext context
        )
            => DoSendNotificationAsync(notificationChannel, model, context);

        protected abstract IAsyncEnumerable<TResult> DoSendNotificationAsync(
            TChannel notificationChannel,
            Models.BaseNotificationModel model,
            NotificationContext context
        );
    }
}
