/*
 * Wraps a restore target identifier as the target item type used by restore job run report
 * notification models.
 */
using Tortevik.SqlBak3.App.Notification.Common.Models;

namespace Tortevik.SqlBak3.App.Notification.Models
{
    internal class RestoreTargetItem : RestoreJobRunReportNotificationModel.TargetItem
    {
        public RestoreTargetItem(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
