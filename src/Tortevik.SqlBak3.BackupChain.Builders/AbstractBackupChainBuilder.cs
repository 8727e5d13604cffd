/*
 * Abstract base for backup chain builders that holds a logger and checks a builder's fixed list of
 * backup types against the types the source type enumerates. Derived builders call that check
 * before fetching backups, and a mismatch in either direction throws a DevException.
 */
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;


using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using Tortevik.Common;
using Tortevik.Utils;


namespace Tortevik.SqlBak3.BackupChain.Builders
{
    internal abstract class AbstractBackupChainBuilder : IBackupChainBuilder
    {
        public abstract IAsyncEnumerable<T> GetBackupChainAsync<T>(IBackupChainBuilderContext<T> builderContext, DateTimeOffset? restorePoint)
            where T : IBackupItem;


        protected AbstractBackupChainBuilder(ILogger logger)
        {
            Logger = logger;
        }


        protected ILogger Logger { get; }


        /// <summary>
        /// Two-way check: a type in the list that the source does not enumerate is "unknown", and a
        /// type the source enumerates but the list omits is "unexpected". The first one found is
        /// reported.
        /// </summary>
        protected static void EnsureBackupTypes(SourceTypeEnum sourceType, BackupTypeEnum[] allBackupTypes)
        {
            var knownBackupTypes = sourceType.EnumerateBackupTypes().ToArrayIfNotArray();

            BackupTypeEnum? unknownType = allBackupTypes
                .Where(p => !knownBackupTypes.Contains(p))
                .Cast<BackupTypeEnum?>()
                .FirstOrDefault();

            if (unknownType != null)
                throw new DevException($"Unknown backup type: \"{unknownType}\".");

            BackupTypeEnum? unexpectedBackupType = knownBackupTypes
                .Where(p => !allBackupTypes.Contains(p))
                .Cast<BackupTypeEnum?>()
                .FirstOrDefault();

            if (unexpectedBackupType != null)
                throw new DevException($"Unexpected backup type: \"{unexpectedBackupType}\".");
        }
    }
}
