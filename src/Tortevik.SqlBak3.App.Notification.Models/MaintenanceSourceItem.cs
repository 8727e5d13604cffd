/*
 * Wraps a maintenance source identifier as the source item type used by maintenance job run report
 * notification models.
 */
using Tortevik.SqlBak3.App.Notification.Common.Models;

namespace Tortevik.SqlBak3.App.Notification.Models
{
    internal class MaintenanceSourceItem : MaintenanceJobRunReportNotificationModel.SourceItem
    {
        public MaintenanceSourceItem(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
