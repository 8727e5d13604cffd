/*
 * Widens the base backup search for MySQL sources to two object names: the requested object
 * limited to dump backups, and a fixed binary log object name limited to binary log backups. Both
 * go through the base class enumeration, source check and grouping by type and time.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Source.MySql;

namespace Tortevik.SqlBak3.App.Job.Restore.BackupChain.Impl
{
	internal class MySqlBackupChainBuilderContext
		: BackupChainBuilderContext
	{
		public MySqlBackupChainBuilderContext(
			IEnumerable<StorageInfo> storageInfos,
			string objectName,
			string? sourceId, IJobRunLogger? jobRunLogger,
			ILogger? logger
		) : base(storageInfos, objectName, sourceId, jobRunLogger, logger)
		{
		}

		// The binary log backups of a source are kept under one object name of their own.
		protected override ObjectNameInfo[] GetObjectNameInfos() =>
		[
			new ObjectNameInfo { ObjectName = ObjectName, BackupTypes = [BackupTypeEnum.MySql_Dump] },
			new ObjectNameInfo { ObjectName = MySqlDefinitions.MySqlBinaryLogObjectName, BackupTypes = [BackupTypeEnum.MySQL_BinaryLog] },
		];
	}
}
