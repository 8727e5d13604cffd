/*
 * Chain builder for any source type without its own builder. It asks the context for every backup
 * type the source enumerates and walks the backups newest to oldest, skipping those taken after
 * the restore point. It gathers backups until it reaches the first full one and then yields them
 * oldest first. If no full backup is reached, it yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;


namespace Tortevik.SqlBak3.BackupChain.Builders
{
    /// <summary>
    /// Default algorithm of building backup chain.
    /// </summary>
    internal class DefaultBackupChainBuilder : AbstractBackupChainBuilder
    {
        public DefaultBackupChainBuilder(SourceTypeEnum sourceType, ILogger<DefaultBackupChainBuilder> logger)
            : base(logger)
        {
            SourceType = sourceType;
        }


        public SourceTypeEnum SourceType { get; }


        public override async IAsyncEnumerable<T> GetBackupChainAsync<T>(IBackupChainBuilderContext<T> builderContext, DateTimeOffset? restorePoint)
        {
            var backupTypes = SourceType.EnumerateBackupTypes().ToArray();

            var backupItems = (await builderContext.GetBackupsAsync(backupTypes).ConfigureAwait(false)).OrderByDescending(p => p.BackupAt);

            // build backup chain: the newest full backup at or before the restore point and the backups after it
            {
                bool haveFullBackup = false;

                var chain = new List<T>();

                foreach (var logBackup in backupItems)
                {
                    if (restorePoint.HasValue && logBackup.BackupAt > restorePoint.Value)
                        continue;

                    // This skips any item whose type is not among the requested types.
                    if (!backupTypes.Contains(logBackup.BackupType))
                        continue;

                    // Inserting at the front keeps the list oldest-first while the loop runs
                    // newest-first. Example: Full@1, Log@2, Log@3 with restore point 2.5 gives
                    // Log@3 skipped, then [Log@2], then [Full@1, Log@2], and the loop breaks.
                    chain.Insert(0, logBackup);

                    if (logBackup.BackupType.GetBackupKind() == BackupKindEnum.Full)
                    {
                        haveFullBackup = true;
                        break;
                    }
                }

                // Without a full backup the chain cannot be restored, so it yields nothing rather
                // than a partial chain.
                if (!haveFullBackup)
                    yield break;

                foreach (var logBackup in chain)
                    yield return logBackup;
            }
        }
    }
}
