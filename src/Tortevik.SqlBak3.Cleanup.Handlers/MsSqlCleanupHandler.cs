using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Cleanup;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Cleanup.Handlers
{
    /// <summary>
    /// MS SQL Server cleanup processing logic
    /// </summary>
    internal class MsSqlCleanupHandler(
        ILogger<MsSqlCleanupHandler> logger
    ) : AbstractCleanupHandler(logger)
    {
        /// <summary>
        /// Full backups (of both types) older than the oldest one to keep go together with everything older than it, so no
        /// differential or log backup is left without its full one; a differential after a kept copy-only full is based on the
        /// regular full before it, which stays too. Differentials go by their own keep settings (no backup depends on them); logs
        /// too, but none after the full before the oldest log to keep, which a restore from that full needs.
        /// </summary>
        protected override async Task<IEnumerable<IBackupItem>> SelectBackupsToDeleteAsync(ICleanupContext cleanupContext, CleanupParams cleanupParams, CancellationToken cancellationToken)
        {
            // Keep settings for backup kinds that are not stored are dropped, so a kind that is
            // not stored never causes a deletion.
            var keepSettings = cleanupParams.KeepSettings.Where(p => cleanupParams.StoredBackupKinds.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            var storedBackupTypes = SourceTypeEnum.MsSql.EnumerateBackupTypes().Where(p => cleanupParams.StoredBackupKinds.Contains(p.GetBackupKind())).ToArray();
            // Sorted oldest first. The First/LastOrDefault calls below depend on this order to
            // find the nearest backup before or after a time.
            var backups = (await cleanupContext.GetBackupsAsync(storedBackupTypes, cancellationToken).ConfigureAwait(false)).OrderBy(p => p.BackupAt).ToArray();
            IBackupItem[] Of(BackupKindEnum backupKind) => backups.Where(p => p.BackupType.GetBackupKind() == backupKind).ToArray();

            Logger?.LogDebug("Backups found: \"{count}\".", backups.Length);

            var selectedToDelete = new List<IBackupItem>();
            // If no full backup reaches the keep time, the full rule deletes nothing.
            // Differentials and logs are then judged only by their own settings.
            if (keepSettings.TryGetValue(BackupKindEnum.Full, out var fullKeepSettings)
                && Of(BackupKindEnum.Full).FirstOrDefault(p => p.BackupAt >= GetKeepFrom(Of(BackupKindEnum.Full), fullKeepSettings)) is { } keepedFullBackup)
            {
                // This is the first backup after the kept full that could serve as a base: a
                // regular full or a differential.
                var nextBase = backups.FirstOrDefault(p => p.BackupAt > keepedFullBackup.BackupAt && p.BackupType is BackupTypeEnum.MSSQL_Full or BackupTypeEnum.MSSQL_Differential);
                if (keepedFullBackup.BackupType == BackupTypeEnum.MSSQL_Full_CopyOnly && nextBase?.BackupType == BackupTypeEnum.MSSQL_Differential)
                {
                    // A differential here depends on the last regular full before the copy-only
                    // one, so keeping starts there. If there is no such full, the copy-only full
                    // stays the boundary.
                    keepedFullBackup = backups.LastOrDefault(p => p.BackupAt < keepedFullBackup.BackupAt && p.BackupType == BackupTypeEnum.MSSQL_Full) ?? keepedFullBackup;
                }
                // Every type older than the boundary goes, so no differential or log is left
                // without its full.
                selectedToDelete.AddRange(backups.Where(p => p.BackupAt < keepedFullBackup.BackupAt));
            }

            foreach (var backupKind in new[] { BackupKindEnum.Differential, BackupKindEnum.Incremental })
            {
                if (keepSettings.TryGetValue(backupKind, out var kindKeepSettings))
                {
                    var keepFrom = GetKeepFrom(Of(backupKind), kindKeepSettings);
                    if (backupKind == BackupKindEnum.Incremental)
                    {
                        // Log example: the oldest log to keep is at 10:00 and the last full before
                        // it is at 08:00. Logs from 08:00 on are kept so a restore from that full
                        // can replay them.
                        keepFrom = Of(BackupKindEnum.Full).LastOrDefault(p => p.BackupAt < keepFrom)?.BackupAt ?? keepFrom;
                    }
                    selectedToDelete.AddRange(Of(backupKind).Where(p => p.BackupAt < keepFrom));
                }
            }

            // Distinct is needed because a backup can be picked both by the full rule and by its
            // own kind's rule.
            return selectedToDelete.Distinct().ToArray();
        }

        /// <summary>
        /// The time from which backups are kept: the keep duration back from now, or the time of the newest backups of the keep
        /// amount when that keeps more.
        /// </summary>
        private static DateTimeOffset GetKeepFrom(IEnumerable<IBackupItem> backups, KeepSettings keepSettings)
        {
            // TimeSpan.MaxValue means keep forever. Subtracting it from UtcNow would throw, so
            // MinValue is used instead.
            var keepFrom = keepSettings.Duration == TimeSpan.MaxValue ? DateTimeOffset.MinValue : DateTimeOffset.UtcNow - keepSettings.Duration;
            // An amount of 0 or less counts as 1. Example: amount 3 skips two and takes the
            // third-newest backup.
            var keepedByAmount = backups.OrderByDescending(p => p.BackupAt).Skip(Math.Max(1, keepSettings.Amount) - 1).FirstOrDefault();

            // The earlier of the two times wins, so whichever rule keeps more backups decides.
            return keepedByAmount != null && keepedByAmount.BackupAt < keepFrom ? keepedByAmount.BackupAt : keepFrom;
        }
    }
}
