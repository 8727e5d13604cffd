using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.BackupChain;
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
            EnsureBackupTypes(builderContext.SourceType, [BackupTypeEnum.Full, BackupTypeEnum.Differential, BackupTypeEnum.TransactionLog]);

            var backupKinds = (await builderContext.GetUnorderedBackupsAsync().ConfigureAwait(false))
                .OrderBackupItemsAsDescending();

            {
                bool haveFullBackupForDiff = false;
                bool haveFullBackupForTransLog = false;


                foreach (var backup in backupKinds)
                {
                    if (restorePoint.HasValue && backup.BackupAt > restorePoint.Value)
                        continue;

                    if (!haveFullBackupForDiff && backup.BackupType == BackupTypeEnum.Full)
                        haveFullBackupForDiff = true;

                    if (!haveFullBackupForTransLog && backup.BackupType == BackupTypeEnum.Differential)
                        haveFullBackupForTransLog = true;

                    switch (backup.BackupType)
                    {
                        case BackupTypeEnum.Full:
                            if (builderContext.BackupTypes.Contains(BackupTypeEnum.Full))
                                yield return backup;
                            break;

                        case BackupTypeEnum.Differential:
                            if (haveFullBackupForDiff && builderContext.BackupTypes.Contains(BackupTypeEnum.Differential))
                                yield return backup;
                            break;

                        case BackupTypeEnum.TransactionLog:
                            if (haveFullBackupForTransLog && builderContext.BackupTypes.Contains(BackupTypeEnum.TransactionLog))
                                yield return backup;
                            break;
                    }
                }
            }
        }
    }
}
