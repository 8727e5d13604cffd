using System.Text.RegularExpressions;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.Common.Jobs
{
	public static class JobEnvironment
	{
		public static class Vars
		{
			public const string JobStartMode_VarName = @"SQLBAK_JOB_START_MODE";		// enumarable value, see JobStartModeEnum
			public const string JobRunSuccess_VarName = @"SQLBAK_JOB_RUN_SUCCESS";		// -1(undefined)/0(false)/1(true)

			public const string ObjectName_VarName = @"SQLBAK_OBJECT_NAME";				// object (database) name

			public const string BackupKind_VarName = @"SQLBAK_BACKUP_KIND";				// enumarable value, see BackupKindEnum
			public const string BackupType_VarName = @"SQLBAK_BACKUP_TYPE";				// enumarable value, see BackupTypeEnum
			public const string BackupSuccess_VarName = @"SQLBAK_BACKUP_SUCCESS";		// -1(undefined)/0(false)/1(true)
			public const string UploadSuccess_VarName = @"SQLBAK_UPLOAD_SUCCESS";		// -1(undefined)/0(false)/1(true)

			public const string SourceObjectName_VarName = @"SQLBAK_SOURCE_OBJECT_NAME";// source object (database) name
			public const string TargetObjectName_VarName = @"SQLBAK_TARGET_OBJECT_NAME";// target object (database) name
			public const string RestoreSuccess_VarName = @"SQLBAK_RESTORE_SUCCESS";		// -1(undefined)/0(false)/1(true)

			private static string EnumToStringParameterValue(Enum value)
			{
				// Adds an underscore between a lower-case letter and the upper-case letter after
				// it, then upper-cases. ScheduledRun becomes SCHEDULED_RUN. Adjacent capitals stay
				// joined.
				return Regex.Replace(value.ToString()!, @"([a-z])([A-Z])", @"$1_$2", RegexOptions.Singleline).ToUpper();
			}

			public static string ToParameterValue(JobStartModeEnum value)
			{
				return EnumToStringParameterValue(value);
			}

			/// <summary>
			/// Unlike JobStartModeEnum, no underscores are inserted: Differential becomes
			/// DIFFERENTIAL.
			/// </summary>
			public static string ToParameterValue(BackupKindEnum value)
			{
				return value.ToString().ToUpper(); // based on valueof BackupKindEnum
			}

			public static string ToParameterValue(BackupTypeEnum value)
			{
				return value.ToString().ToUpper(); // based on value of BackupTypeEnum
			}

			/// <summary>
			/// Returns only 1 or 0. The -1 undefined state never comes from here.
			/// </summary>
			public static int ToParameterValue(bool value)
			{
				return value ? 1 : 0;
			}
		}
	}
}
