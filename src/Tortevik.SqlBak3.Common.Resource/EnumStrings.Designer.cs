namespace Tortevik.SqlBak3.Common.Resource {
	[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCode]
	public class EnumStrings {
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal EnumStrings() {
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.SqlBak3.Common.Resource.EnumStrings", typeof(EnumStrings).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		public static string BackupKind_Differential_Name {
			get {
				return ResourceManager.GetString("BackupKind_Differential_Name", resourceCulture);
			}
		}

		public static string BackupKind_Differential_ShortName {
			get {
				return ResourceManager.GetString("BackupKind_Differential_ShortName", resourceCulture);
			}
		}

		public static string BackupKind_Full_Name {
			get {
				return ResourceManager.GetString("BackupKind_Full_Name", resourceCulture);
			}
		}

		public static string BackupKind_Full_ShortName {
			get {
				return ResourceManager.GetString("BackupKind_Full_ShortName", resourceCulture);
			}
		}

		public static string BackupKind_Incremental_Name {
			get {
				return ResourceManager.GetString("BackupKind_Incremental_Name", resourceCulture);
			}
		}

		public static string BackupKind_Incremental_ShortName {
			get {
				return ResourceManager.GetString("BackupKind_Incremental_ShortName", resourceCulture);
			}
		}

		public static string BackupKind_Unknown_Name {
			get {
				return ResourceManager.GetString("BackupKind_Unknown_Name", resourceCulture);
			}
		}

		public static string BackupKind_Unknown_ShortName {
			get {
				return ResourceManager.GetString("BackupKind_Unknown_ShortName", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_Differential_Name {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_Differential_Name", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_Differential_ShortName {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_Differential_ShortName", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_Full_CopyOnly_Name {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_Full_CopyOnly_Name", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_Full_CopyOnly_ShortName {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_Full_CopyOnly_ShortName", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_Full_Name {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_Full_Name", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_Full_ShortName {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_Full_ShortName", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_TransactionLog_CopyOnly_Name {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_TransactionLog_CopyOnly_Name", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_TransactionLog_CopyOnly_ShortName {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_TransactionLog_CopyOnly_ShortName", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_TransactionLog_Name {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_TransactionLog_Name", resourceCulture);
			}
		}

		public static string BackupType_MSSQL_TransactionLog_ShortName {
			get {
				return ResourceManager.GetString("BackupType_MSSQL_TransactionLog_ShortName", resourceCulture);
			}
		}

		public static string BackupType_MySQL_BinaryLog_Name {
			get {
				return ResourceManager.GetString("BackupType_MySQL_BinaryLog_Name", resourceCulture);
			}
		}

		public static string BackupType_MySQL_BinaryLog_ShortName {
			get {
				return ResourceManager.GetString("BackupType_MySQL_BinaryLog_ShortName", resourceCulture);
			}
		}

		public static string BackupType_MySQL_Dump_Name {
			get {
				return ResourceManager.GetString("BackupType_MySQL_Dump_Name", resourceCulture);
			}
		}

		public static string BackupType_MySQL_Dump_ShortName {
			get {
				return ResourceManager.GetString("BackupType_MySQL_Dump_ShortName", resourceCulture);
			}
		}

		public static string BackupType_PgSQL_Dump_Name {
			get {
				return ResourceManager.GetString("BackupType_PgSQL_Dump_Name", resourceCulture);
			}
		}

		public static string BackupType_PgSQL_Dump_ShortName {
			get {
				return ResourceManager.GetString("BackupType_PgSQL_Dump_ShortName", resourceCulture);
			}
		}

		public static string BackupType_Unknown_Name {
			get {
				return ResourceManager.GetString("BackupType_Unknown_Name", resourceCulture);
			}
		}

		public static string BackupType_Unknown_ShortName {
			get {
				return ResourceManager.GetString("BackupType_Unknown_ShortName", resourceCulture);
			}
		}

		public static string FileIntegrityCheckType_ByChecksum_Name {
			get {
				return ResourceManager.GetString("FileIntegrityCheckType_ByChecksum_Name", resourceCulture);
			}
		}

		public static string FileIntegrityCheckType_BySize_Name {
			get {
				return ResourceManager.GetString("FileIntegrityCheckType_BySize_Name", resourceCulture);
			}
		}

		public static string MaintenanceHandlerType_ShellScript_Name {
			get {
				return ResourceManager.GetString("MaintenanceHandlerType_ShellScript_Name", resourceCulture);
			}
		}

		public static string MaintenanceHandlerType_ShellScript_ShortName {
			get {
				return ResourceManager.GetString("MaintenanceHandlerType_ShellScript_ShortName", resourceCulture);
			}
		}

		public static string MaintenanceHandlerType_SourceScript_Name {
			get {
				return ResourceManager.GetString("MaintenanceHandlerType_SourceScript_Name", resourceCulture);
			}
		}

		public static string MaintenanceHandlerType_SourceScript_ShortName {
			get {
				return ResourceManager.GetString("MaintenanceHandlerType_SourceScript_ShortName", resourceCulture);
			}
		}

		public static string MaintenanceHandlerType_Unknown_Name {
			get {
				return ResourceManager.GetString("MaintenanceHandlerType_Unknown_Name", resourceCulture);
			}
		}

		public static string MaintenanceHandlerType_Unknown_ShortName {
			get {
				return ResourceManager.GetString("MaintenanceHandlerType_Unknown_ShortName", resourceCulture);
			}
		}

		public static string NotificationChannelType_Email_Name {
			get {
				return ResourceManager.GetString("NotificationChannelType_Email_Name", resourceCulture);
			}
		}

		public static string NotificationChannelType_Email_ShortName {
			get {
				return ResourceManager.GetString("NotificationChannelType_Email_ShortName", resourceCulture);
			}
		}

		public static string NotificationChannelType_Slack_Name {
			get {
				return ResourceManager.GetString("NotificationChannelType_Slack_Name", resourceCulture);
			}
		}

		public static string NotificationChannelType_Slack_ShortName {
			get {
				return ResourceManager.GetString("NotificationChannelType_Slack_ShortName", resourceCulture);
			}
		}

		public static string NotificationChannelType_Unknown_Name {
			get {
				return ResourceManager.GetString("NotificationChannelType_Unknown_Name", resourceCulture);
			}
		}

		public static string NotificationChannelType_Unknown_ShortName {
			get {
				return ResourceManager.GetString("NotificationChannelType_Unknown_ShortName", resourceCulture);
			}
		}

		public static string NotificationType_JobRunFailed_Name {
			get {
				return ResourceManager.GetString("NotificationType_JobRunFailed_Name", resourceCulture);
			}
		}

		public static string NotificationType_JobRunFailed_ShortName {
			get {
				return ResourceManager.GetString("NotificationType_JobRunFailed_ShortName", resourceCulture);
			}
		}

		public static string NotificationType_JobRunsTooLong_Name {
			get {
				return ResourceManager.GetString("NotificationType_JobRunsTooLong_Name", resourceCulture);
			}
		}

		public static string NotificationType_JobRunsTooLong_ShortName {
			get {
				return ResourceManager.GetString("NotificationType_JobRunsTooLong_ShortName", resourceCulture);
			}
		}

		public static string NotificationType_JobRunSuccess_Name {
			get {
				return ResourceManager.GetString("NotificationType_JobRunSuccess_Name", resourceCulture);
			}
		}

		public static string NotificationType_JobRunSuccess_ShortName {
			get {
				return ResourceManager.GetString("NotificationType_JobRunSuccess_ShortName", resourceCulture);
			}
		}

		public static string NotificationType_Test_Name {
			get {
				return ResourceManager.GetString("NotificationType_Test_Name", resourceCulture);
			}
		}

		public static string NotificationType_Test_ShortName {
			get {
				return ResourceManager.GetString("NotificationType_Test_ShortName", resourceCulture);
			}
		}

		public static string NotificationType_Unknown_Name {
			get {
				return ResourceManager.GetString("NotificationType_Unknown_Name", resourceCulture);
			}
		}

		public static string NotificationType_Unknown_ShortName {
			get {
				return ResourceManager.GetString("NotificationType_Unknown_ShortName", resourceCulture);
			}
		}

		public static string SourceObjectKind_Database_Name {
			get {
				return ResourceManager.GetString("SourceObjectKind_Database_Name", resourceCulture);
			}
		}

		public static string SourceObjectKind_Database_ShortName {
			get {
				return ResourceManager.GetString("SourceObjectKind_Database_ShortName", resourceCulture);
			}
		}

		public static string SourceObjectKind_Unknown_Name {
			get {
				return ResourceManager.GetString("SourceObjectKind_Unknown_Name", resourceCulture);
			}
		}

		public static string SourceObjectKind_Unknown_ShortName {
			get {
				return ResourceManager.GetString("SourceObjectKind_Unknown_ShortName", resourceCulture);
			}
		}

		public static string SourceType_MSSQL_Name {
			get {
				return ResourceManager.GetString("SourceType_MSSQL_Name", resourceCulture);
			}
		}

		public static string SourceType_MSSQL_ShortName {
			get {
				return ResourceManager.GetString("SourceType_MSSQL_ShortName", resourceCulture);
			}
		}

		public static string SourceType_MySQL_Name {
			get {
				return ResourceManager.GetString("SourceType_MySQL_Name", resourceCulture);
			}
		}

		public static string SourceType_MySQL_ShortName {
			get {
				return ResourceManager.GetString("SourceType_MySQL_ShortName", resourceCulture);
			}
		}

		public static string SourceType_PgSQL_Name {
			get {
				return ResourceManager.GetString("SourceType_PgSQL_Name", resourceCulture);
			}
		}

		public static string SourceType_PgSQL_ShortName {
			get {
				return ResourceManager.GetString("SourceType_PgSQL_ShortName", resourceCulture);
			}
		}

		public static string SourceType_Unknown_Name {
			get {
				return ResourceManager.GetString("SourceType_Unknown_Name", resourceCulture);
			}
		}

		public static string SourceType_Unknown_ShortName {
			get {
				return ResourceManager.GetString("SourceType_Unknown_ShortName", resourceCulture);
			}
		}

		public static string StorageType_AmazonS3_Name {
			get {
				return ResourceManager.GetString("StorageType_AmazonS3_Name", resourceCulture);
			}
		}

		public static string StorageType_AmazonS3_ShortName {
			get {
				return ResourceManager.GetString("StorageType_AmazonS3_ShortName", resourceCulture);
			}
		}

		public static string StorageType_AzureBlob_Name {
			get {
				return ResourceManager.GetString("StorageType_AzureBlob_Name", resourceCulture);
			}
		}

		public static string StorageType_AzureBlob_ShortName {
			get {
				return ResourceManager.GetString("StorageType_AzureBlob_ShortName", resourceCulture);
			}
		}

		public static string StorageType_BackblazeB2_Name {
			get {
				return ResourceManager.GetString("StorageType_BackblazeB2_Name", resourceCulture);
			}
		}

		public static string StorageType_BackblazeB2_ShortName {
			get {
				return ResourceManager.GetString("StorageType_BackblazeB2_ShortName", resourceCulture);
			}
		}

		public static string StorageType_Box_Name {
			get {
				return ResourceManager.GetString("StorageType_Box_Name", resourceCulture);
			}
		}

		public static string StorageType_Box_ShortName {
			get {
				return ResourceManager.GetString("StorageType_Box_ShortName", resourceCulture);
			}
		}

		public static string StorageType_Dropbox_Name {
			get {
				return ResourceManager.GetString("StorageType_Dropbox_Name", resourceCulture);
			}
		}

		public static string StorageType_Dropbox_ShortName {
			get {
				return ResourceManager.GetString("StorageType_Dropbox_ShortName", resourceCulture);
			}
		}

		public static string StorageType_Folder_Name {
			get {
				return ResourceManager.GetString("StorageType_Folder_Name", resourceCulture);
			}
		}

		public static string StorageType_Folder_ShortName {
			get {
				return ResourceManager.GetString("StorageType_Folder_ShortName", resourceCulture);
			}
		}

		public static string StorageType_FTP_Name {
			get {
				return ResourceManager.GetString("StorageType_FTP_Name", resourceCulture);
			}
		}

		public static string StorageType_FTP_ShortName {
			get {
				return ResourceManager.GetString("StorageType_FTP_ShortName", resourceCulture);
			}
		}

		public static string StorageType_GoogleDrive_Name {
			get {
				return ResourceManager.GetString("StorageType_GoogleDrive_Name", resourceCulture);
			}
		}

		public static string StorageType_GoogleDrive_ShortName {
			get {
				return ResourceManager.GetString("StorageType_GoogleDrive_ShortName", resourceCulture);
			}
		}

		public static string StorageType_OneDriveBusiness_Name {
			get {
				return ResourceManager.GetString("StorageType_OneDriveBusiness_Name", resourceCulture);
			}
		}

		public static string StorageType_OneDriveBusiness_ShortName {
			get {
				return ResourceManager.GetString("StorageType_OneDriveBusiness_ShortName", resourceCulture);
			}
		}

		public static string StorageType_OneDrivePersonal_Name {
			get {
				return ResourceManager.GetString("StorageType_OneDrivePersonal_Name", resourceCulture);
			}
		}

		public static string StorageType_OneDrivePersonal_ShortName {
			get {
				return ResourceManager.GetString("StorageType_OneDrivePersonal_ShortName", resourceCulture);
			}
		}

		public static string StorageType_S3Compatible_Name {
			get {
				return ResourceManager.GetString("StorageType_S3Compatible_Name", resourceCulture);
			}
		}

		public static string StorageType_S3Compatible_ShortName {
			get {
				return ResourceManager.GetString("StorageType_S3Compatible_ShortName", resourceCulture);
			}
		}

		public static string StorageType_SFTP_Name {
			get {
				return ResourceManager.GetString("StorageType_SFTP_Name", resourceCulture);
			}
		}

		public static string StorageType_SFTP_ShortName {
			get {
				return ResourceManager.GetString("StorageType_SFTP_ShortName", resourceCulture);
			}
		}

		public static string StorageType_Unknown_Name {
			get {
				return ResourceManager.GetString("StorageType_Unknown_Name", resourceCulture);
			}
		}

		public static string StorageType_Unknown_ShortName {
			get {
				return ResourceManager.GetString("StorageType_Unknown_ShortName", resourceCulture);
			}
		}

		public static string StorageType_YandexDisk_Name {
			get {
				return ResourceManager.GetString("StorageType_YandexDisk_Name", resourceCulture);
			}
		}

		public static string StorageType_YandexDisk_ShortName {
			get {
				return ResourceManager.GetString("StorageType_YandexDisk_ShortName", resourceCulture);
			}
		}
	}
}
