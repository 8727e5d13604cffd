/*
 * Runs one cleanup pass: it returns early with a warning when keep settings or stored backup kinds
 * are empty, lets the subclass choose which backups to remove, then deletes them oldest first
 * through the cleanup context.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Cleanup;

namespace Tortevik.SqlBak3.Cleanup.Handlers
{
    abstract class AbstractCleanupHandler : ICleanupHandler
    {
        protected AbstractCleanupHandler(ILogger? logger)
        {
            Logger = logger;
        }

        protected ILogger? Logger { get; }

        /// <summary>
        /// Subclasses decide which backups go; they are called only after both keep settings and
        /// stored backup kinds are known to be non-empty.
        /// </summary>
        protected abstract Task<IEnumerable<IBackupItem>> SelectBackupsToDeleteAsync(ICleanupContext cleanupContext, CleanupParams cleanupParams, CancellationToken cancellationToken);

        public async Task CleanupAsync(ICleanupContext cleanupContext, CleanupParams cleanupParams, CancellationToken cancellationToken)
        {
            if (!cleanupParams.KeepSettings.Any())
            {
                Logger?.LogWarning("Keep settings not specified.");

                return;
            }

            if (!cleanupParams.StoredBackupKinds.Any())
            {
                Logger?.LogWarning("Backup kinds not specified.");

                return;
            }

            // Sorting by BackupAt makes deletion run from the oldest backup to the newest,
            // whatever order the subclass returned.
            var backupsToDelete = (await SelectBackupsToDeleteAsync(cleanupContext, cleanupParams, cancellationToken).ConfigureAwait(false))
                                    .OrderBy(p => p.BackupAt)
                                    .ToArray();

            Logger?.LogDebug("Backups to delete: \"{count}\".", backupsToDelete.Length);

            // Deletes run one at a time; an exception from any delete stops the loop and leaves
            // the later backups in place.
            foreach (IBackupItem backup in backupsToDelete)
            {
                await cleanupContext.DeleteBackupAsync(backup, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
