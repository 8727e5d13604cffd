/*
 * Adapts a restore job-run notification model for email rendering by wrapping its targets,
 * restores and restore points in nested view classes that add display names. Each wrapper builds
 * its array of child wrappers on first access and caches it, so later enumerations reuse the same
 * objects. The plain-text writer lets the base class write first. It then writes a heading line
 * per target, a numbered line per restore and an indented bullet per restore point, choosing
 * success or failure and verify or restore wording for each item.
 */
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Email.Models;

public class RestoreJobRunReportEmailModel : JobRunReportEmailModel<RestoreJobRunReportNotificationModel>
{
    /// <summary>
    /// Null until Targets is first read; after that it holds an array, so the Select projection
    /// runs only once.
    /// </summary>
    IEnumerable<TargetItem>? _targets;

    public RestoreJobRunReportEmailModel(RestoreJobRunReportNotificationModel notificationModel) : base(notificationModel)
    {
    }

    public IEnumerable<TargetItem> Targets =>
        _targets ??= _notificationModel.Targets.Select(p => new TargetItem(p)).ToArray();

    /// <summary>
    /// Counts every node in the tree: the target count, plus for each target its restore count plus
    /// the restore points of each restore. Example: one target with two restores holding 3 and 1
    /// points gives 1 + (2 + 3 + 1) = 7.
    /// </summary>
    public override int DetailsCount => Targets.Aggregate(Targets.Count(),
        (a, s) => a + s.Restores.Aggregate(s.Restores.Count(), (b, r) => b + r.RestorePoints.Count()));

    protected override async Task WriteTxtInfoAsync(StreamWriter streamWriter, CancellationToken cancellationToken)
    {
        // The base text comes first, so the per-target details follow it in the body.
        await base.WriteTxtInfoAsync(streamWriter, cancellationToken)
            .ConfigureAwait(false);

        foreach (TargetItem target in Targets)
        {
            await streamWriter.WriteLineAsync(target.SourceKindName + ": " + target.DisplaySourceName, cancellationToken).ConfigureAwait(false);
            // A target with no restores gets only its heading line and no Restores label.
            if (target.Restores.Any())
            {
                await streamWriter.WriteLineAsync(JobRunReportStrings.LBL_Restores + ":", cancellationToken).ConfigureAwait(false);

                // Numbering starts at 1 and restarts for each target.
                int restoreIndex = 1;

                foreach (RestoreItem restoreItem in target.Restores)
                {
                    // Database targets use database-specific format strings, and every other
                    // object kind falls back to the generic ones. Both the success and the failure
                    // wording are chosen here, and IsSuccess later decides which one gets
                    // formatted with the source and target object names.
                    string restoreSuccessTxt = target.ObjectKind switch
                    {
                        SourceObjectKindEnum.Database => restoreItem.IsVerifyOnly
                            ? JobRunReportStrings.TXT_Database_VerifySuccess1
                            : JobRunReportStrings.TXT_Database_RestoreSuccess2,
                        _ => restoreItem.IsVerifyOnly
                            ? JobRunReportStrings.TXT_VerifySuccess1
                            : JobRunReportStrings.TXT_RestoreSuccess2
                    };

                    string restoreFailedTxt = target.ObjectKind switch
                    {
                        SourceObjectKindEnum.Database => restoreItem.IsVerifyOnly
                            ? JobRunReportStrings.TXT_Database_VerifyFailed1
                            : JobRunReportStrings.TXT_Database_RestoreFailed2,
                        _ => restoreItem.IsVerifyOnly
                            ? JobRunReportStrings.TXT_VerifyFailed1
                            : JobRunReportStrings.TXT_RestoreFailed2
                    };

                    // Restore-point wording depends only on verify-only mode, not on the object
                    // kind.
                    string restorePointSuccessTxt = restoreItem.IsVerifyOnly
                        ? JobRunReportStrings.TXT_VerifyPointSuccess3
                        : JobRunReportStrings.TXT_RestorePointSuccess3;

                    string restorePointFailedTxt = restoreItem.IsVerifyOnly
                        ? JobRunReportStrings.TXT_VerifyPointFailed3
                        : JobRunReportStrings.TXT_RestorePointFailed3;

                    string restoreTxt = restoreItem.IsSuccess
                        ? string.Format(restoreSuccessTxt, restoreItem.SourceObjectName, restoreItem.TargetObjectName)
                        : string.Format(restoreFailedTxt, restoreItem.SourceObjectName, restoreItem.TargetObjectName);

                    await streamWriter.WriteLineAsync($"  {restoreIndex}. {restoreTxt}", cancellationToken).ConfigureAwait(false);

                    foreach (RestorePointItem restorePointItem in restoreItem.RestorePoints)
                    {
                        // Reuses restoreTxt for each point, formatting it with the backup type
                        // name, the backup time passed through ToTimeZone, and the storage display
                        // name.
                        restoreTxt = restorePointItem.IsSuccess
                            ?
                            string.Format(restorePointSuccessTxt, restorePointItem.BackupTypeName,
                                ToTimeZone(restorePointItem.BackupAt), restorePointItem.DisplayStorageName)
                            : string.Format(restorePointFailedTxt, restorePointItem.BackupTypeName,
                                ToTimeZone(restorePointItem.BackupAt), restorePointItem.DisplayStorageName);

                        await streamWriter.WriteLineAsync("    - " + restoreTxt, cancellationToken).ConfigureAwait(false);
                    }

                    restoreIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Read-only view over one notification target that adds derived kind and display names.
    /// </summary>
    public class TargetItem
    {
        readonly RestoreJobRunReportNotificationModel.TargetItem _item;
        IEnumerable<RestoreItem>? _restores;

        public TargetItem(RestoreJobRunReportNotificationModel.TargetItem item)
        {
            _item = item;
        }

        public SourceTypeEnum SourceType => _item.SourceType;
        /// <summary>
        /// Derived from the source type; it decides between database and generic wording in the
        /// text report.
        /// </summary>
        public SourceObjectKindEnum ObjectKind => SourceType.GetObjectKind();
        public string SourceName => _item.SourceName;

        public string SourceKindName => SourceType.GetSourceKind().GetDisplayName()!;
        /// <summary>
        /// Gives the source type's display name, a space, then the source name wrapped in double
        /// quotes.
        /// </summary>
        public string DisplaySourceName => SourceType.GetDisplayName() + " \"" + SourceName + "\"";

        /// <summary>
        /// Wrapped and cached on first read, like Targets.
        /// </summary>
        public IEnumerable<RestoreItem> Restores => _restores ??= _item.Restores.Select(p => new RestoreItem(p)).ToArray();
    }

    public class RestoreItem
    {
        readonly RestoreJobRunReportNotificationModel.RestoreItem _item;
        IEnumerable<RestorePointItem>? _restorePoints;

        public RestoreItem(RestoreJobRunReportNotificationModel.RestoreItem item)
        {
            _item = item;
        }

        public string SourceObjectName => _item.SourceObjectName;
        public string TargetObjectName => _item.TargetObjectName;
        public bool IsVerifyOnly => _item.IsVerifyOnly;
        public bool IsSuccess => _item.IsSuccess;

        /// <summary>
        /// Cached on first read, so repeated enumeration yields the same wrapper instances.
        /// </summary>
        public IEnumerable<RestorePointItem> RestorePoints => _restorePoints ??=
            _item.RestorePoints.Select(p => new RestorePointItem(p)).ToArray();
    }

    public class RestorePointItem
    {
        readonly RestoreJobRunReportNotificationModel.RestorePointItem _item;

        public RestorePointItem(RestoreJobRunReportNotificationModel.RestorePointItem item)
        {
            _item = item;
        }

        public StorageTypeEnum StorageType => _item.StorageType;
        public string StorageTypeName => StorageType.GetDisplayName();

        public string StorageName => _item.StorageName;
        /// <summary>
        /// Joins the storage type display name and the storage name with a colon and a space.
        /// </summary>
        public string DisplayStorageName => StorageTypeName + ": " + StorageName;

        public bool IsSuccess => _item.IsSuccess;
        public BackupTypeEnum BackupType => _item.BackupType;
        public DateTime BackupAt => _item.BackupAt;
        public string BackupTypeName => BackupType.GetDisplayName();
    }
}
