namespace Tortevik.SqlBak3.Common.AppEnv
{
	public static class AppEnvironment
	{
		/// <summary>
		/// Changing any value here changes the exact variable name every lookup of it has to use.
		/// </summary>
		public static class Vars
		{
			public const string App_TempFolder_VarName = @"app_temp_folder";				// name of the variable without curly brackets
			
			public const string MSSQL_BackupFolder_VarName = @"mssql_backup_folder";		// name of the variable without curly brackets
			public const string MSSQL_DataFolder_VarName = @"mssql_data_folder";			// name of the variable without curly brackets
			public const string MSSQL_LogFolder_VarName = @"mssql_log_folder";				// name of the variable without curly brackets
		}
	}
}
