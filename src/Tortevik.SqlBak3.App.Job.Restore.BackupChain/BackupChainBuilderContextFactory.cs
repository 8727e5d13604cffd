/*
 * Chooses the backup chain builder context for a restore: MySQL sources get their own context
 * type, and every other source type uses the general one. Both are built from the same storages,
 * object name, source id and run logger.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Job.Restore.BackupChain.Impl;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Restore.BackupChain;

internal static class BackupChainBuilderContextFactory
{
	internal static IBackupChainBuilderContext<BackupItem> CreateContext(IServiceProvider? serviceProvider, SourceTypeEnum sourceType, string? sourceId, string? objectName,
		IEnumerable<StorageInfo> storageInfos, IJobRunLogger jobRunLogger)
	{
		// With no service provider the null-conditional gives the context a null logger instead of
		// throwing.
		return sourceType switch
		{
			SourceTypeEnum.MySql => new MySqlBackupChainBuilderContext(storageInfos, objectName, sourceId, jobRunLogger, 
				serviceProvider?.GetService<ILogger<MySqlBackupChainBuilderContext>>()),
			
			_ => new BackupChainBuilderContext(storageInfos, objectName, sourceId, jobRunLogger,
				serviceProvider?.GetService<ILogger<BackupChainBuilderContext>>())
		};
	}
}
