/*
 * Two stages stored as short: Started is 0 and Finished is 1.
 */
namespace Tortevik.SqlBak3.App.Notification.Common
{
    public enum NotificationStageEnum : short
    {
        Started,
        Finished
    }
}
