/*
 * Recipients must support equality against any recipient and provide a display name.
 */
namespace Tortevik.SqlBak3.App.Notification.Common
{
    public interface INotificationRecipient : IEquatable<INotificationRecipient>
    {
        string GetDisplayName();
    }
}
