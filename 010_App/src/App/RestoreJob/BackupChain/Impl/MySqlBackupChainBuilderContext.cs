using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.Common.Backup;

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
	}
}
