/*
 * Per-send settings: required app information and an optional callback that receives a recipient,
 * a stage, a possible exception and a cancellation token.
 */
using Tortevik.SqlBak3.App.Common;

namespace Tortevik.SqlBak3.App.Notification.Common
{
    public sealed class NotificationContext
    {
        public Func<INotificationRecipient, NotificationStageEnum, Exception?, CancellationToken, Task>? NotificationCallback { get; init; }
        public required ISqlBakAppInfo AppInfo { get; init; }
    }
}
