/*
 * Chooses backups to delete for sources with one Full type and at most one Incremental type. For
 * Full backups it keeps everything from the older of two anchors onward: the Nth newest by amount
 * and the oldest within the duration window. For Incremental backups it computes a cutoff the same
 * way, then pulls it back to the nearest earlier Full backup so that Full backup's incrementals
 * are kept. Selected items are removed from the working list, so the Incremental pass never sees
 * backups the Full pass already chose.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Cleanup;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;
using Tortevik.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Cleanup.Handlers
{
    class DefaultCleanupHandler : AbstractCleanupHandler
    {
        public DefaultCleanupHandler(SourceTypeEnum sourceType, ILogger<DefaultCleanupHandler>? logger) : base(logger)
        {
            SourceType = sourceType;
        }

        public SourceTypeEnum SourceType { get; }

        protected override async Task<IEnumerable<IBackupItem>> SelectBackupsToDeleteAsync(ICleanupContext cleanupContext, CleanupParams cleanupParams, CancellationToken cancellationToken)
        {
            // Only keep settings for kinds that are actually stored count; settings for other
            // kinds are dropped here.
            var keepSettings = cleanupParams.KeepSettings.Where(p => cleanupParams.StoredBackupKinds.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);

            if (!keepSettings.Any()) {
                Logger?.LogWarning("No keep settings for supported backup kinds.");
                return Enumerable.Empty<IBackupItem>();
            }

            var knownBackupTypes = SourceType.EnumerateBackupTypes().ToArrayIfNotArray();

            var fullBackupTypes = knownBackupTypes.Where(p => p.GetBackupKind() == BackupKindEnum.Full).ToArray();
            var diffBackupTypes = knownBackupTypes.Where(p => p.GetBackupKind() == BackupKindEnum.Differential).ToArray();
            var incBackupTypes = knownBackupTypes.Where(p => p.GetBackupKind() == BackupKindEnum.Incremental).ToArray();

            // The type layout is checked before any backups are fetched: exactly one Full type, no
            // Differential type and at most one Incremental type, otherwise DevException.
            if (fullBackupTypes.Length != 1)
            {
                throw new DevException("Not exactly one Full backup type defined.");
            }

            if (diffBackupTypes.Length > 0)
            {
                throw new DevException("Diff backups are not supported by this handler.");
            }

            if (incBackupTypes.Length > 1)
            {
                throw new DevException("No more than one Inc baskup type supported by this handler.");
            }

            var storedBackupTypes = knownBackupTypes.Where(p => cleanupParams.StoredBackupKinds.Contains(p.GetBackupKind())).ToArray();

            var selectedToDelete = new List<IBackupItem>();

            Logger?.LogDebug("Getting a list of backups.");

            List<IBackupItem> allBackups;
            
            try
            {
                // Only backup types whose kind is stored are requested, so allBackups holds no
                // other types; failures are logged and rethrown unless they are cancellation for
                // this token.
                var backups = await cleanupContext.GetBackupsAsync(storedBackupTypes, cancellationToken).ConfigureAwait(false);

                allBackups = backups.ToList();
            }
            catch (Exception exception) when (!exception.IsCancellationException(cancellationToken))
            {
                Logger?.LogError(exception, "Failed to search backups.");
                throw;
            }

            Logger?.LogDebug("Backups found: \"{count}\".", allBackups.Count);

            if (allBackups.Count > 0)
            {
                // One timestamp is shared by both passes so the Full and Incremental duration
                // cutoffs use the same instant.
                var utcNow = DateTimeOffset.UtcNow;

                if (keepSettings.TryGetValue(BackupKindEnum.Full, out KeepSettings? fullBackupKeepSettings))
                {
                    Logger?.LogDebug("Keep settings for Full backups: \"{keepSettings}\".", fullBackupKeepSettings);

                    var fullBackups = allBackups.Where(p => fullBackupTypes.Contains(p.BackupType)).ToArray();

                    Logger?.LogDebug("Full backups: \"{count}\".", fullBackups.Length);

                    if (fullBackups.Length > 0) {
                        // An amount of zero or less is treated as 1, so the newest Full backup
                        // always survives this rule.
                        var keepFullBackupAmount = Math.Max(1, fullBackupKeepSettings.Amount);

                        // Example: Amount 3 with Full backups on days 1, 5, 9 and 12 gives 12, 9,
                        // 5, 1; skipping 2 yields day 5. With fewer backups than Amount the result
                        // is null.
                        var keepedFullBackupByAmount = fullBackups.OrderByDescending(p => p.BackupAt).Skip(keepFullBackupAmount - 1).FirstOrDefault();

                        Logger?.LogTrace("Keeped Full backup by amount \"{kfba}\".", keepedFullBackupByAmount?.AsString());

                        // TimeSpan.MaxValue means keep forever; using MinValue avoids the
                        // out-of-range error that subtracting MaxValue from a date would throw.
                        var keepFullBackupAt = fullBackupKeepSettings.Duration == TimeSpan.MaxValue ? DateTimeOffset.MinValue : utcNow - fullBackupKeepSettings.Duration;
                        var keepedFullBackupByDuration = fullBackups.Where(p => p.BackupAt >= keepFullBackupAt).OrderBy(p => p.BackupAt).FirstOrDefault();

                        Logger?.LogTrace("Keeped Full backup by duration \"{kfbd}\".", keepedFullBackupByDuration?.AsString());

                        // The older anchor wins, so a backup kept by either rule survives:
                        // by-amount day 5 and by-duration day 9 keep day 5. If one is null the
                        // other is used; if both are null nothing is deleted here.
                        var keepedFullBackup = keepedFullBackupByAmount != null && keepedFullBackupByDuration != null
                            ? keepedFullBackupByAmount.BackupAt < keepedFullBackupByDuration.BackupAt ? keepedFullBackupByAmount : keepedFullBackupByDuration
                            : keepedFullBackupByAmount ?? keepedFullBackupByDuration;

                        Logger?.LogDebug("Keeped Full backup \"{kfb}\".", keepedFullBackup?.AsString());

                        if (keepedFullBackup != null) {
                            // Everything of a known type at or before the anchor except the anchor
                            // itself, compared by reference, is deleted, which covers older
                            // Incremental backups as well.
                            var backupsToDelete = allBackups.Where(p => knownBackupTypes.Contains(p.BackupType))
                                                            .Where(p => p != keepedFullBackup)
                                                            .Where(p => p.BackupAt <= keepedFullBackup.BackupAt);

                            AddSelectedToDelete(backupsToDelete);
                        }
                    }
                }
                else
                {
                    Logger?.LogDebug("No keep settings for Full backups.");
                }

                if (keepSettings.TryGetValue(BackupKindEnum.Incremental, out KeepSettings? incBackupKeepSettings))
                {
                    Logger?.LogDebug("Keep settings for Inc backups: \"{keepSettings}\".", incBackupKeepSettings);

                    // Same clamp as for Full backups: at least the newest Incremental backup is
                    // kept by amount.
                    var keepIncBackupAmount = Math.Max(1, incBackupKeepSettings.Amount);

                    var keepedIncBackupByAmount = allBackups.Where(p => incBackupTypes.Contains(p.BackupType))
                                                            .OrderByDescending(p => p.BackupAt)
                                                            .Skip(keepIncBackupAmount - 1)
                                                            .FirstOrDefault();

                    Logger?.LogTrace("Keeped Inc backup by amount \"{kfba}\".", keepedIncBackupByAmount?.AsString());

                    var keepIncBackupAt = incBackupKeepSettings.Duration == TimeSpan.MaxValue ? DateTimeOffset.MinValue : utcNow - incBackupKeepSettings.Duration;

                    // The earlier of the duration cutoff and the Nth newest Incremental wins.
                    // Example: a duration cutoff of day 10 and the amount-kept Incremental on day
                    // 8 move the cutoff to day 8.
                    if (keepedIncBackupByAmount != null && keepedIncBackupByAmount.BackupAt < keepIncBackupAt) {
                        keepIncBackupAt = keepedIncBackupByAmount.BackupAt;
                    }

                    // Only when Full backups are stored: the latest Full backup strictly before
                    // the cutoff, among those not already selected, becomes the new cutoff.
                    // Example: cutoff day 10 and Full on day 7 keep Incremental backups from day 7
                    // onward.
                    var nearestPreviousFullBackup = cleanupParams.StoredBackupKinds.Contains(BackupKindEnum.Full)
                                                    ? allBackups.Where(p => fullBackupTypes.Contains(p.BackupType))
                                                                .Where(p => p.BackupAt < keepIncBackupAt)
                                                                .OrderByDescending(p => p.BackupAt)
                                                                .FirstOrDefault()
                                                    : null;

                    if (nearestPreviousFullBackup != null) {
                        keepIncBackupAt = nearestPreviousFullBackup.BackupAt;
                    }

                    // The comparison is strict, so an Incremental backup made exactly at the
                    // cutoff is kept.
                    var backupsToDelete = allBackups.Where(p => incBackupTypes.Contains(p.BackupType))
                                                    .Where(p => p.BackupAt < keepIncBackupAt);

                    AddSelectedToDelete(backupsToDelete);
                }
                else
                {
                    Logger?.LogDebug("No keep settings for Inc backups.");
                }
                
                // The items are materialized first because they are lazy queries over allBackups,
                // which this loop changes. Each item is added once, and every item is removed from
                // allBackups so later selections ignore it.
                void AddSelectedToDelete(IEnumerable<IBackupItem> items)
                {
                    foreach (var item in items.ToArrayIfNotArray())
                    {
                        if (!selectedToDelete.Contains(item))
                        {
                            selectedToDelete.Add(item);
                        }
                        allBackups.Remove(item);
                    }
                }
            }

            // Empty when no backups were found or neither kind had usable settings.
            return selectedToDelete;
        }
    }
}
