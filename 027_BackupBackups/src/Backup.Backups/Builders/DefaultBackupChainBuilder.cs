using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Source;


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
            var backupItems = (await builderContext.GetUnorderedBackupsAsync().ConfigureAwait(false)).OrderBackupItemsAsDescending();

            // build backup chain
            {
                bool haveFullBackup = false;

                var backupTypes = builderContext.GetPossibleBackupTypes();

                foreach (var logBackup in backupItems)
                {
                    if (restorePoint.HasValue && logBackup.BackupAt > restorePoint.Value)
                        continue;

                    if (!haveFullBackup && logBackup.BackupType.GetBackupKind().ContainData())
                        haveFullBackup = true;

                    if (!backupTypes.Contains(logBackup.BackupType))
                        continue;

                    if (!haveFullBackup)
                        continue;

                    yield return logBackup;
                }
            }
        }
    }
}
