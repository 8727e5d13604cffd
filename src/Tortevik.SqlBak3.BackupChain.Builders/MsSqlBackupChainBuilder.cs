/*
 * Builds the SQL Server restore chain. After EnsureBackupTypes confirms that its five types match
 * the MsSql source, it walks backups newest to oldest up to the restore point. It takes the logs
 * newer than the newest differential, that differential, and then the full backup it sits on, and
 * the loop stops at that full. The chain is yielded oldest first, or not at all when no full
 * backup is found.
 */
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;


namespace Tortevik.SqlBak3.BackupChain.Builders
{
    internal class MsSqlBackupChainBuilder : AbstractBackupChainBuilder
    {
        public MsSqlBackupChainBuilder(ILogger<MsSqlBackupChainBuilder> logger)
            : base(logger)
        {
        }


        public override async IAsyncEnumerable<T> GetBackupChainAsync<T>(IBackupChainBuilderContext<T> builderContext, DateTimeOffset? restorePoint)
        {
            // The list must equal the MsSql source's types, so it includes the copy-only log type;
            // that type matches no case in the switch below and never joins the chain.
            BackupTypeEnum[] backupTypes = [BackupTypeEnum.MSSQL_Full, BackupTypeEnum.MSSQL_Full_CopyOnly, BackupTypeEnum.MSSQL_Differential, BackupTypeEnum.MSSQL_TransactionLog, BackupTypeEnum.MSSQL_TransactionLog_CopyOnly];
            EnsureBackupTypes(SourceTypeEnum.MsSql, backupTypes);

            var backupKinds = (await builderContext.GetBackupsAsync(backupTypes).ConfigureAwait(false))
                .OrderByDescending(p => p.BackupAt);

            // From the newest backwards: the logs after the differential (or the full), the newest differential, then the full
            // it is based on (a copy-only full is the base of no differential), restored in the opposite order.
            {
                // Set when a full backup is taken, which ends the walk.
                bool haveFullBackupForDiff = false;
                // Set at the first (newest) differential. From then on, older logs, older
                // differentials and copy-only fulls are passed over.
                bool haveFullBackupForTransLog = false;

                var chain = new List<T>();

                foreach (var backup in backupKinds)
                {
                    if (restorePoint.HasValue && backup.BackupAt > restorePoint.Value)
                        continue;

                    switch (backup.BackupType)
                    {
                        case BackupTypeEnum.MSSQL_Full:
                        case BackupTypeEnum.MSSQL_Full_CopyOnly when !haveFullBackupForTransLog:
                            chain.Insert(0, backup);
                            haveFullBackupForDiff = true;
                            break;

                        case BackupTypeEnum.MSSQL_Differential:
                            if (!haveFullBackupForTransLog)
                                chain.Insert(0, backup);
                            // Example: Full@1, Log@2, Diff@3, Log@4 gives [Log@4], then [Diff@3,
                            // Log@4], then Log@2 is skipped, and the result is [Full@1, Diff@3,
                            // Log@4].
                            haveFullBackupForTransLog = true;
                            break;

                        case BackupTypeEnum.MSSQL_TransactionLog:
                            if (!haveFullBackupForTransLog)
                                chain.Insert(0, backup);
                            break;
                    }

                    if (haveFullBackupForDiff)
                        break;
                }

                if (!haveFullBackupForDiff)
                    yield break;

                foreach (var backup in chain)
                    yield return backup;
            }
        }
    }
}
