/*
 * Common abstract root for every notification payload that the notification services accept.
 */
namespace Tortevik.SqlBak3.App.Notification.Common.Models
{
    public abstract class BaseNotificationModel
    {
        protected BaseNotificationModel()
        {
        }
    }
}
