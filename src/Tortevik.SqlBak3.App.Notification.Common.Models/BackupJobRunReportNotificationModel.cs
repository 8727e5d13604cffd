/*
 * Describes the outcome of a backup job run as a three-level tree: each source holds its backups,
 * and each backup holds its uploads to storages. The constructor fixes the job type to Backup and
 * passes the logs to the base class. The run's identity, times and overall success come from
 * required init properties.
 */
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Notification.Common.Models
{
    public class BackupJobRunReportNotificationModel : JobRunReportNotificationModel
    {
        private readonly IEnumerable<SourceItem> _sources;

        /// <summary>
        /// Callers must still set the base class's required members (JobName, JobId, JobRunId,
        /// StartedAt, FinishedAt, IsSuccess) in an object initializer, since this constructor does
        /// not mark them as set.
        /// </summary>
        public BackupJobRunReportNotificationModel(
            IEnumerable<SourceItem> sources,
            IEnumerable<LogItem> logs
        ) : base(
            jobType: JobTypeEnum.Backup,
            logs: logs
        )
        {
            _sources = sources;
        }

        public IEnumerable<SourceItem> Sources => _sources;

        public class SourceItem
        {
            public required SourceTypeEnum SourceType { get; init; }
            public required string SourceName { get; init; }

            public required IEnumerable<BackupItem> Backups { get; init; }
        }

        public class BackupItem
        {
            public required BackupTypeEnum BackupType { get; init; }
            public required string ObjectName { get; init; }
            public required bool IsSuccess { get; init; }
            public long? BackupSize { get; init; }
            public long? CompressedSize { get; init; }

            public required IEnumerable<UploadItem> Uploads { get; init; }
        }

        public class UploadItem
        {
            public required StorageTypeEnum StorageType { get; init; }
            public required string StorageName { get; init; }
            public required bool IsSuccess { get; init; }
        }
    }
}
