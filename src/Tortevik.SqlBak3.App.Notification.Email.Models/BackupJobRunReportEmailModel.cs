/*
 * Wraps a backup job run notification model for email templates, exposing its sources, each
 * source's backups and each backup's uploads as nested view objects with ready-made display
 * strings. Each nested collection is built on first access and cached as an array, so templates
 * that enumerate it repeatedly reuse the same wrapper objects. DetailsCount totals sources,
 * backups and uploads. WriteTxtInfoAsync appends a plain-text report after the base text: one line
 * per source, then numbered backups, with upload results only under successful backups.
 */
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Email.Models
{
    public class BackupJobRunReportEmailModel : JobRunReportEmailModel<BackupJobRunReportNotificationModel>
    {
        public class SourceItem
        {
            private readonly BackupJobRunReportNotificationModel.SourceItem _item;

            public SourceItem(BackupJobRunReportNotificationModel.SourceItem item)
            {
                _item = item;
            }

            public SourceTypeEnum SourceType => _item.SourceType;
            public string SourceName => _item.SourceName;
            public string SourceKindName => SourceType.GetSourceKind().GetDisplayName();
            /// <summary>
            /// Produces the type display name followed by the source name in double quotes.
            /// </summary>
            public string DisplaySourceName => SourceType.GetDisplayName() + " \"" + SourceName + "\"";
            private IEnumerable<BackupItem> _backups;
            /// <summary>
            /// ToArray materialises the projection once, so later reads return the cached wrappers
            /// instead of creating new BackupItem objects on every enumeration.
            /// </summary>
            public IEnumerable<BackupItem> Backups => _backups ??= _item.Backups.Select(p => new BackupItem(p)).ToArray();
        }

        public class BackupItem
        {
            private readonly BackupJobRunReportNotificationModel.BackupItem _item;

            public BackupItem(BackupJobRunReportNotificationModel.BackupItem item)
            {
                _item = item;
            }

            public BackupTypeEnum BackupType => _item.BackupType;
            public string BackupTypeName => BackupType.GetDisplayName();
            public string ObjectName => _item.ObjectName;
            public bool IsSuccess => _item.IsSuccess;

            public string SizeStr
            {
                get
                {
                    // Yields null when BackupSize is missing. When CompressedSize is missing or
                    // equal to BackupSize, only the backup size is shown. For BackupSize 1000 and
                    // CompressedSize 400, the compressed size follows in parentheses.
                    return null
                        ?? (_item.BackupSize is not null ? ((_item.CompressedSize is null || _item.CompressedSize == _item.BackupSize) ? FileUtils.ToHumanFileSize(_item.BackupSize.Value) : (FileUtils.ToHumanFileSize(_item.BackupSize.Value) + " (" + FileUtils.ToHumanFileSize(_item.CompressedSize.Value) + ")")) : null)
                        ;
                }
            }

            private IEnumerable<UploadItem> _uploads;
            /// <summary>
            /// The uploads are cached the same way as Backups, so wrappers are built once per
            /// BackupItem.
            /// </summary>
            public IEnumerable<UploadItem> Uploads => _uploads ??= _item.Uploads.Select(p => new UploadItem(p)).ToArray();
        }

        public class UploadItem
        {
            private readonly BackupJobRunReportNotificationModel.UploadItem _item;

            public UploadItem(BackupJobRunReportNotificationModel.UploadItem item)
            {
                _item = item;
            }

            public StorageTypeEnum StorageType => _item.StorageType;
            public string StorageTypeName => StorageType.GetDisplayName();
            public string StorageName => _item.StorageName;
            public string DisplayStorageName => StorageTypeName + ": " + StorageName;
            public bool IsSuccess => _item.IsSuccess;
        }

        public BackupJobRunReportEmailModel(BackupJobRunReportNotificationModel notificationModel) : base(notificationModel)
        {
        }

        private IEnumerable<SourceItem> _sources;
        /// <summary>
        /// Cached on first read, so Sources and DetailsCount work over the same wrapper instances.
        /// </summary>
        public IEnumerable<SourceItem> Sources => _sources ??= _notificationModel.Sources.Select(p => new SourceItem(p)).ToArray();

        /// <summary>
        /// The seed is the number of sources, and each source adds its backup count plus its
        /// uploads. For example, two sources, where the first has 3 backups with one upload each
        /// and the second has none, give 2 + 3 + 3 = 8. Uploads of failed backups are counted too.
        /// </summary>
        public override int DetailsCount => Sources.Aggregate(Sources.Count(), (a, s) => a + s.Backups.Aggregate(s.Backups.Count(), (e, b) => e + b.Uploads.Count()));

        protected override async Task WriteTxtInfoAsync(StreamWriter streamWriter, CancellationToken cancellationToken)
        {
            await base.WriteTxtInfoAsync(streamWriter, cancellationToken).ConfigureAwait(false);

            foreach (SourceItem source in Sources)
            {
                await streamWriter.WriteLineAsync(source.SourceKindName + ": " + source.DisplaySourceName, cancellationToken).ConfigureAwait(false);
                // The Backups label is written only when the source has at least one backup.
                // Sources without backups get just their own line.
                if (source.Backups.Any())
                {
                    await streamWriter.WriteLineAsync(JobRunReportStrings.LBL_Backups + ":", cancellationToken).ConfigureAwait(false);
                    // Numbering restarts at 1 for each source.
                    int backupIndex = 1;
                    foreach (BackupItem backupItem in source.Backups)
                    {
                        // Failed backups use a format without the size argument, so SizeStr is
                        // read only for successful ones.
                        string backupStr = backupItem.IsSuccess ? string.Format(JobRunReportStrings.TXT_BackupSuccess2, backupItem.BackupTypeName, backupItem.ObjectName, backupItem.SizeStr) : string.Format(JobRunReportStrings.TXT_BackupFailed2, backupItem.BackupTypeName, backupItem.ObjectName);
                        await streamWriter.WriteLineAsync($"  {backupIndex:d}. {backupStr}", cancellationToken).ConfigureAwait(false);
                        // Upload lines are written only for successful backups. Uploads attached
                        // to a failed backup are skipped in the text output.
                        if (backupItem.IsSuccess)
                        {
                            foreach (UploadItem uploadItem in backupItem.Uploads)
                            {
                                string uploadStr = uploadItem.IsSuccess ? string.Format(JobRunReportStrings.TXT_UploadSuccess1, uploadItem.DisplayStorageName) : string.Format(JobRunReportStrings.TXT_UploadFailed1, uploadItem.DisplayStorageName);
                                await streamWriter.WriteLineAsync("    - " + uploadStr, cancellationToken).ConfigureAwait(false);
                            }
                        }
                        backupIndex++;
                    }
                }
            }
        }
    }
}
