/*
 * Report payload for a maintenance job run: each source lists its maintenance handlers, with a
 * success flag per handler. The constructor fixes the job type to Maintenance and stores the
 * sources through ToArrayIfNotArray, as the base does with logs.
 */
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Common.Models
{
    public class MaintenanceJobRunReportNotificationModel : JobRunReportNotificationModel
    {
        private readonly IEnumerable<SourceItem> _sources;

        public MaintenanceJobRunReportNotificationModel(
            IEnumerable<SourceItem> sources,
            IEnumerable<LogItem> logs
        ) : base(
            jobType: JobTypeEnum.Maintenance,
            logs: logs
        )
        {
            _sources = sources.ToArrayIfNotArray();
        }

        public IEnumerable<SourceItem> Sources => _sources;

        public class SourceItem
        {
            public required SourceTypeEnum SourceType { get; init; }
            public required string SourceName { get; init; }

            public required IEnumerable<MaintenanceHandlerItem> MaintenanceHandlers { get; init; }
        }

        public class MaintenanceHandlerItem
        {
            /// <summary>
            /// Unlike its siblings this is not marked required, so an initializer that omits it
            /// leaves the enum's default value.
            /// </summary>
            public MaintenanceHandlerTypeEnum MaintenanceHandlerType { get; init; }
            public required bool IsSuccess { get; init; }
        }
    }
}
