/*
 * Chooses a chain builder by source type. MsSql and MySql get their own builders, and every other
 * value falls back to the default builder bound to that source type. Each builder's logger is
 * resolved from the provider, so a null provider or an unregistered logger passes a null logger.
 */
using System;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Tortevik.SqlBak3.BackupChain.Builders;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Source;


namespace Tortevik.SqlBak3.BackupChain
{
    public static class BackupChainBuilderFactory
    {
        public static IBackupChainBuilder CreateBackupChainBuilder(IServiceProvider services, SourceTypeEnum sourceType)
        {
            return sourceType switch
            {
                SourceTypeEnum.MsSql => new MsSqlBackupChainBuilder(services?.GetService<ILogger<MsSqlBackupChainBuilder>>()),
                SourceTypeEnum.MySql => new MySqlBackupChainBuilder(services?.GetService<ILogger<MySqlBackupChainBuilder>>()),
                _ => new DefaultBackupChainBuilder(sourceType, services?.GetService<ILogger<DefaultBackupChainBuilder>>())
            };
        }
    }
}
