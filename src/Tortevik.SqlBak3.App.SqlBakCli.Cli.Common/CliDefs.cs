/*
 * Central table of CLI spellings: command names, the long and short key of every option per
 * command, accepted aliases for backup kinds, and default values. Help writers, converters and the
 * command lookup in CliHelper all read these constants, so renaming one changes what users type
 * and what help prints.
 */
using Tortevik.SqlBak3.Common;
using Backup = Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

internal static class CliDefs
{
	/// <summary>
	/// Four spaces; option lines in help get one pad, wrapped continuation lines get two.
	/// </summary>
	public static string HelpPadString => @"    ";

	/// <summary>
	/// Accepted spellings for the backup type argument, long names first, then short aliases.
	/// </summary>
	public static class BackupKindDefs
	{
		public const string Common_Full = @"full";
		public const string Common_Differential = @"differential";
		public const string Common_Incremental = @"incremental";
		public const string MsSql_TransactionLog = @"transaction-log";

		/// <summary>
		/// Same text as Common_Full; kept separately as the default value.
		/// </summary>
		public const string Default = @"full";

		public const string Common_Full_1s = @"f";
		public const string Common_Differential_4s = @"diff";
		public const string Common_Differential_3s = @"dif";
		public const string Common_Differential_1s = @"d";
		public const string Common_Incremental_4s = @"incr";
		public const string Common_Incremental_3s = @"inc";
		public const string Common_Incremental_1s = @"i";
		public const string MsSql_TransactionLog_Alt1 = @"transaction_log";
		public const string MsSql_TransactionLog_Alt2 = @"transactionlog";
		public const string MsSql_TransactionLog_4s = @"tran";
		public const string MsSql_TransactionLog_2s = @"tl";
		public const string MsSql_TransactionLog_1s = @"t";

		/// <summary>
		/// Each enum value maps to all spellings that select it, with the canonical name first;
		/// BackupKindArgConverter reads element 0 of Full as the displayed default. All
		/// transaction-log spellings land on Incremental, so "tl" or "tran" selects the same kind
		/// as "inc".
		/// </summary>
		public static readonly Dictionary<Backup.BackupKindEnum, string[]> Map = new Dictionary<Backup.BackupKindEnum, string[]>
		{
			{
				Backup.BackupKindEnum.Full, [
					Common_Full, Common_Full_1s
				]
			},
			{
				Backup.BackupKindEnum.Differential, [
					Common_Differential, Common_Differential_4s, Common_Differential_3s, Common_Differential_1s
				]
			},
			{
				Backup.BackupKindEnum.Incremental, [
					Common_Incremental, Common_Incremental_4s, Common_Incremental_3s, Common_Incremental_1s,
					MsSql_TransactionLog, MsSql_TransactionLog_Alt1, MsSql_TransactionLog_Alt2, MsSql_TransactionLog_4s, MsSql_TransactionLog_2s, MsSql_TransactionLog_1s
				]
			}
		};
	}

	/// <summary>
	/// Keys for run-backup; each option has a long form used with "--" and a short form used with
	/// "-".
	/// </summary>
	public static class BackupCommand
	{
		public const string CommandName = "run-backup";

		public const string Key_FileName_Full = @"job-settings";
		public const string Key_FileName_Short = @"js";

		public const string Key_BackupKind_Full = @"backup-type";
		public const string Key_BackupKind_Short = @"bt";

		public const string Key_CopyOnly_Full = @"copy-only";
		public const string Key_CopyOnly_Short = @"co";

		public const string Key_LogLevel_Full = @"log-level";
		public const string Key_LogLevel_Short = @"ll";

		/// <summary>
		/// Values used when the matching option is omitted: a full backup that is not copy-only.
		/// </summary>
		public static class Defaults
		{
			public const Backup.BackupKindEnum BackupKind = Backup.BackupKindEnum.Full;
			public const bool CopyOnly = false;
		}
	}

	/// <summary>
	/// Help keys shared by every command; GetCliCommand checks both forms before parsing.
	/// </summary>
	public static class CommonCommand
	{
		public const string Key_ShowHelpFull = @"help";
		public const string Key_ShowHelpShort = @"h";
	}

	/// <summary>
	/// Keys shared by job-running commands; they repeat the backup, maintenance and restore keys.
	/// </summary>
	public static class CommonJobCommand
	{
		public const string Key_FileName_Full = @"job-settings";
		public const string Key_FileName_Short = @"js";


		public const string Key_LogLevel_Full = @"log-level";
		public const string Key_LogLevel_Short = @"ll";

		public static class Defaults
		{
			/// <summary>
			/// Shown as the default in the log level help text built by LogLevelArgConverter.
			/// </summary>
			public const App.JobRunLogger.JobRunLogLevelEnum JobRunLogLevel = App.JobRunLogger.JobRunLogLevelEnum.Info;
		}
	}

	public static class ConfigCommand
	{
		public const string CommandName = "config";

		public const string Key_UserName_Full = @"user";
		public const string KeyUserName_Short = @"u";
		public const string Key_Reset_Full = @"reset";
		public const string Key_Reset_Short = @"r";
		public const string Key_OutputInfo_Full = @"output-info";
		public const string Key_OutputInfo_Short = @"oi";
	}

	/// <summary>
	/// Keys for the command chosen when no command name is given, for example "--version".
	/// </summary>
	public static class EmptyCommand
	{
		public const string Key_ShowVersionFull = @"version";
		public const string Key_ShowVersionShort = @"v";
	}

	/// <summary>
	/// Short keys are scoped per command, so "t" here does not clash with the backup kind alias.
	/// </summary>
	public static class EncryptCommand
	{
		public const string CommandName = "encrypt";

		public const string Key_TextFull = @"text";
		public const string Key_TextShort = @"t";

		public const string Key_FileFull = @"file";
		public const string Key_FileShort = @"f";
	}

	public static class MaintenanceCommand
	{
		public const string CommandName = "run-maintenance";

		public const string Key_FileName_Full = @"job-settings";
		public const string Key_FileName_Short = @"js";

		public const string Key_LogLevel_Full = @"log-level";
		public const string Key_LogLevel_Short = @"ll";
	}

	public static class RestoreCommand
	{
		public const string CommandName = "run-restore";

		public const string Key_FileName_Full = @"job-settings";
		public const string Key_FileName_Short = @"js";

		public const string Key_VerifyOnly_Full = @"verify-only";
		public const string Key_VerifyOnly_Short = @"vo";

		public const string Key_LogLevel_Full = @"log-level";
		public const string Key_LogLevel_Short = @"ll";

		public static class Defaults
		{
			/// <summary>
			/// Restore performs a real restore unless verify-only is given.
			/// </summary>
			public const bool VerifyOnly = false;
		}
	}

	public static class TestEmailCommand
	{
		public const string CommandName = "test-email";

		public const string Key_EmailFull = @"email";
		public const string Key_EmailShort = @"e";
	}

	public static class TestSlackCommand
	{
		public const string CommandName = "test-slack";

		public const string Key_UrlFull = @"url";
		public const string Key_UrlShort = @"u";
	}
}
