/*
 * Report payload for a restore job run, organized as targets, then restores per target, then
 * restore points per restore. The constructor fixes the job type to Restore and stores the targets
 * through ToArrayIfNotArray, as the base does with logs. Each level carries its own IsSuccess, and
 * nothing here ties a parent's flag to those of its children.
 */
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Common.Models
{
    public class RestoreJobRunReportNotificationModel : JobRunReportNotificationModel
    {
        private readonly IEnumerable<TargetItem> _targets;

        public RestoreJobRunReportNotificationModel(
            IEnumerable<TargetItem> targets,
            IEnumerable<LogItem> logs
        ) : base(
            jobType: JobTypeEnum.Restore,
            logs: logs
        )
        {
            _targets = targets.ToArrayIfNotArray();
        }

        public IEnumerable<TargetItem> Targets => _targets;

        public class TargetItem
        {
            /// <summary>
            /// The target side of the restore uses the same source type and name fields that the
            /// other reports use for sources.
            /// </summary>
            public required SourceTypeEnum SourceType { get; init; }
            public required string SourceName { get; init; }

            public required IEnumerable<RestoreItem> Restores { get; init; }
        }

        public class RestoreItem
        {
            public required string SourceObjectName { get; init; }
            public required string TargetObjectName { get; init; }
            public required bool IsVerifyOnly { get; init; }
            public required bool IsSuccess { get; init; }

            public required IEnumerable<RestorePointItem> RestorePoints { get; init; }
        }

        public class RestorePointItem
        {
            public required StorageTypeEnum StorageType { get; init; }
            public required string StorageName { get; init; }

            public required BackupTypeEnum BackupType { get; init; }
            public required DateTime BackupAt { get; init; }
            public required bool IsSuccess { get; init; }
        }
    }
}
