/*
 * A channel exposes its recipients and can be cloned with a different recipient set. The generic
 * form supplies GetRecipients by casting its typed Recipients.
 */
namespace Tortevik.SqlBak3.App.Notification.Common
{
    public interface INotificationChannel
    {
        IEnumerable<INotificationRecipient> GetRecipients();
        INotificationChannel Clone(IEnumerable<INotificationRecipient> recipients);
    }

    public interface INotificationChannel<T> : INotificationChannel where T : INotificationRecipient
    {
        IEnumerable<T> Recipients { get; }

        IEnumerable<INotificationRecipient> INotificationChannel.GetRecipients() => Recipients.Cast<INotificationRecipient>();
    }
}
