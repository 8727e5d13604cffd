/*
 * Wraps a backup source identifier as the source item type that backup job run report notification
 * models expect.
 */
using Tortevik.SqlBak3.App.Notification.Common.Models;

namespace Tortevik.SqlBak3.App.Notification.Models
{
    internal class BackupSourceItem : BackupJobRunReportNotificationModel.SourceItem
    {
        public BackupSourceItem(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
