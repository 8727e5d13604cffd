/*
 * Default values for a new backup job: one database at a time through backup, compress and send,
 * compression off, the DotNetZip engine at Normal level, notification skip flags, and settings for
 * the pattern-based object filter.
 */
using Tortevik.SqlBak3.Common.Archive;

namespace Tortevik.SqlBak3.Common.Backup
{
	public static class BackupDefaults
	{
		public static class BackupJobDefaults
		{
			// New job creation Create New dialog default values
			public const BackupProcedureOrderEnum BackupProcedureOrder = BackupProcedureOrderEnum.BackupOneCompressSend;
			public const bool IsCompressionEnabled = false;
			public const ArchiveEngineEnum ArchiveEngine = ArchiveEngineEnum.DotNetZip;
			public const CompressionLevelEnum CompressionLevel = CompressionLevelEnum.Normal;
			public const bool RunMissedBackups = false; /* Run missed backups: disabled by default */

			public static class NotificationDefaults
			{
				public static class JobRunSuccessDefaults
				{
					/// <summary>
					/// Both skip flags default to true for differential and incremental backups.
					/// </summary>
					public const bool SkipDifferential = true;
					public const bool SkipIncremental = true;
				}
			}

			public static class PatternBasedObjectFilterDefaults
			{
				/// <summary>
				/// Filters default to case-insensitive wildcard matching without an inverted
				/// condition.
				/// </summary>
				public const PatternTypeEnum PatternType = PatternTypeEnum.Wildcard;
				public const bool InverseCondition = false;
				public const bool CaseSensitive = false;
			}
		}
	}
}
