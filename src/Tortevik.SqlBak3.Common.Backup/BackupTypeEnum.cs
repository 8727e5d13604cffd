using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.Common.Backup
{
	/// <summary>
	/// Backup type.
	/// </summary>
	[EnumName("BT")]
	public enum BackupTypeEnum : short
	{
		/// <summary>
		/// The links give each type its backup kind and source type. Cleanup groups types by kind,
		/// and per-source lists of types are built from the source type.
		/// </summary>
		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Unknown)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.Unknown)]
		[EnumMember(Value = @"unknown")]
		[Display(Order = (int)Unknown, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_Unknown_Name",	// NOTE THAT the resource name is bound to the terms used in the translation dictionary			
			ShortName = @"BackupType_Unknown_ShortName")]
		Unknown = 0,

		/// <summary>
		/// The EnumMember strings must stay equal to the constants in BackupTypeEnumDefs. The
		/// numeric values are short and also set the Display order.
		/// </summary>
		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Full)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
		[EnumMember(Value = @"mssql_full")]
		[Display(Order = (int)MSSQL_Full, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_MSSQL_Full_Name",	// NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupType_MSSQL_Full_ShortName")]
		MSSQL_Full = 1,

		/// <summary>
		/// A copy-only full has the Full kind. Cleanup still treats a differential after it as
		/// based on the regular full before it.
		/// </summary>
		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Full)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
		[EnumMember(Value = @"mssql_full_co")]
		[Display(Order = (int)MSSQL_Full_CopyOnly, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_MSSQL_Full_CopyOnly_Name",	// NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupType_MSSQL_Full_CopyOnly_ShortName")]
		MSSQL_Full_CopyOnly = 2,

		/// <summary>
		/// Differentials have their own kind, so cleanup applies their own keep settings and
		/// nothing depends on them.
		/// </summary>
		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Differential)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
		[EnumMember(Value = @"mssql_differential")]
		[Display(Order = (int)MSSQL_Differential, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_MSSQL_Differential_Name",	// NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupType_MSSQL_Differential_ShortName")]
		MSSQL_Differential = 3,

		/// <summary>
		/// Both log types have the Incremental kind. Cleanup keeps them from the full backup that
		/// comes before the oldest log to keep.
		/// </summary>
		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Incremental)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
		[EnumMember(Value = @"mssql_transaction_log")]
		[Display(Order = (int)MSSQL_TransactionLog, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_MSSQL_TransactionLog_Name",		// NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupType_MSSQL_TransactionLog_ShortName")]
		MSSQL_TransactionLog = 4,

		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Incremental)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
		[EnumMember(Value = @"mssql_transaction_log_co")]
		[Display(Order = (int)MSSQL_TransactionLog_CopyOnly, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_MSSQL_TransactionLog_CopyOnly_Name",	// NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupType_MSSQL_TransactionLog_CopyOnly_ShortName")]
		MSSQL_TransactionLog_CopyOnly = 5,

		/// <summary>
		/// MySQL values start at 11 and PgSQL values at 21. Because Display Order reuses the value,
		/// types sort grouped by source.
		/// </summary>
		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Full)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MySql)]
		[EnumMember(Value = @"mysql_dump")]
		[Display(Order = (int)MySql_Dump, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_MySQL_Dump_Name",	// NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupType_MySQL_Dump_ShortName")]
		MySql_Dump = 11,

		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Incremental)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MySql)]
		[EnumMember(Value = @"mysql_binary_log")]
		[Display(Order = (int)MySQL_BinaryLog, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_MySQL_BinaryLog_Name",	// NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupType_MySQL_BinaryLog_ShortName")]
		MySQL_BinaryLog = 12,

		[EnumLink(typeof(BackupKindEnum), BackupKindEnum.Full)]
		[EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.PgSql)]
		[EnumMember(Value = @"pgsql_dump")]
		[Display(Order = (int)PgSQL_Dump, ResourceType = typeof(EnumStrings),
			Name = @"BackupType_PgSQL_Dump_Name",	// NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupType_PgSQL_Dump_ShortName")]
		PgSQL_Dump = 21,
	}

	/// <summary>
	/// Backup type.
	/// </summary>
	public static class BackupTypeEnumDefs
	{
		/// <summary>
		/// Must match the EnumName attribute on BackupTypeEnum.
		/// </summary>
		public const string EnumName = @"BT";

		/// <summary>
		/// These repeat the EnumMember strings for use where a constant is needed, so both must be
		/// changed together.
		/// </summary>
		public const string Unknown_EnumMember = @"unknown";
		public const string MsSqlFull_EnumMember = @"mssql_full";
		public const string MsSqlFullCopyOnly_EnumMember = @"mssql_full_co";
		public const string MsSqlDifferential_EnumMember = @"mssql_differential";
		public const string MsSqlTransactionLog_EnumMember = @"mssql_transaction_log";
		public const string MsSqlTransactionLogCopyOnly_EnumMember = @"mssql_transaction_log_co";
		public const string MySqlDump_EnumMember = @"mysql_dump";
		public const string MySqlBinaryLog_EnumMember = @"mysql_binary_log";
		public const string PgSqlDump_EnumMember = @"pgsql_dump";
	}
}
