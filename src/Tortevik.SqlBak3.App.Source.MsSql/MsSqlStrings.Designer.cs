namespace Tortevik.SqlBak3.App.Source.MsSql
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class MsSqlStrings {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		#pragma warning disable CS1591
		
		internal MsSqlStrings() {
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.SqlBak3.App.Source.MsSql.MsSqlStrings", typeof(MsSqlStrings).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Backup {0} is a {1} backup while a {2} backup was expected..
		/// </summary>
		internal static string ERROR_BackupHasUnexpectedType3 {
			get {
				return ResourceManager.GetString("ERROR_BackupHasUnexpectedType3", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Backup set was not found at &apos;{0}&apos;..
		/// </summary>
		internal static string ERROR_BackupSetNotFound1 {
			get {
				return ResourceManager.GetString("ERROR_BackupSetNotFound1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to The backup set &apos;{0}&apos; is corrupt or requires a newer version of SQL Server to read..
		/// </summary>
		internal static string ERROR_CorruptedOrIncompatibleBackupSet1 {
			get {
				return ResourceManager.GetString("ERROR_CorruptedOrIncompatibleBackupSet1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Database {0} file with logical name {1} is used by other process ({2}).
		/// </summary>
		internal static string ERROR_DbFileBusy3 {
			get {
				return ResourceManager.GetString("ERROR_DbFileBusy3", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to build connection string..
		/// </summary>
		internal static string ERROR_FailedToBuidConnectionString {
			get {
				return ResourceManager.GetString("ERROR_FailedToBuidConnectionString", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to build connection..
		/// </summary>
		internal static string ERROR_FailedToBuildConnection {
			get {
				return ResourceManager.GetString("ERROR_FailedToBuildConnection", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to connect to server &apos;{0}&apos;..
		/// </summary>
		internal static string ERROR_FailedToConnectToServer1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToConnectToServer1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to evaluate a backup type based on the name {0}..
		/// </summary>
		internal static string ERROR_FailedToEvaluateBackupType1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToEvaluateBackupType1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get backup folder..
		/// </summary>
		internal static string ERROR_FailedToGetBackupFolder {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetBackupFolder", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get a backup header for the set {0}..
		/// </summary>
		internal static string ERROR_FailedToGetBackupSetHeader1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetBackupSetHeader1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get a backup info for the set {0}..
		/// </summary>
		internal static string ERROR_FailedToGetBackupSetInfo1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetBackupSetInfo1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get databases..
		/// </summary>
		internal static string ERROR_FailedToGetDatabases {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetDatabases", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get data folder..
		/// </summary>
		internal static string ERROR_FailedToGetDataFolder {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetDataFolder", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get backup info for the database {0} (latest {1} backup)..
		/// </summary>
		internal static string ERROR_FailedToGetDbBackupInfo2 {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetDbBackupInfo2", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get backup info for the database {0}..
		/// </summary>
		internal static string ERROR_FailedToGetDbFiles1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetDbFiles1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get log folder..
		/// </summary>
		internal static string ERROR_FailedToGetLogFolder {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetLogFolder", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get server folders..
		/// </summary>
		internal static string ERROR_FailedToGetServerFolders {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetServerFolders", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get server property &apos;{0}&apos;..
		/// </summary>
		internal static string ERROR_FailedToGetServerProperty1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetServerProperty1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get server registry value &apos;{0}&apos; in &apos;{1}&apos; subkey of &apos;{2}&apos; root key..
		/// </summary>
		internal static string ERROR_FailedToGetServerRegistryValue3 {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetServerRegistryValue3", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get server variable &apos;{0}&apos;..
		/// </summary>
		internal static string ERROR_FailedToGetServerVariable1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetServerVariable1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get version..
		/// </summary>
		internal static string ERROR_FailedToGetVersion {
			get {
				return ResourceManager.GetString("ERROR_FailedToGetVersion", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to prepare backup chain..
		/// </summary>
		internal static string ERROR_FailedToPrepareBackupChain {
			get {
				return ResourceManager.GetString("ERROR_FailedToPrepareBackupChain", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to prepare for backup..
		/// </summary>
		internal static string ERROR_FailedToPrepareForBackup {
			get {
				return ResourceManager.GetString("ERROR_FailedToPrepareForBackup", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to restore database {0} from backup at &apos;{1}&apos;..
		/// </summary>
		internal static string ERROR_FailedToRestoreFromBackup2 {
			get {
				return ResourceManager.GetString("ERROR_FailedToRestoreFromBackup2", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to set multi user mode for the database {0}..
		/// </summary>
		internal static string ERROR_FailedToSetMultiUserMode1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToSetMultiUserMode1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to set single user mode for the database {0}..
		/// </summary>
		internal static string ERROR_FailedToSetSingleUserMode1 {
			get {
				return ResourceManager.GetString("ERROR_FailedToSetSingleUserMode1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Failed to get last restore info for the database {0}..
		/// </summary>
		internal static string ERROR_FaledToGetLastDbRestoreInfo1 {
			get {
				return ResourceManager.GetString("ERROR_FaledToGetLastDbRestoreInfo1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Impersonification is not supported..
		/// </summary>
		internal static string ERROR_IntegratedSecurityNotSupported {
			get {
				return ResourceManager.GetString("ERROR_IntegratedSecurityNotSupported", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Multi backup set operations are not supported. Backup &apos;{0}&apos;.
		/// </summary>
		internal static string ERROR_MultiBackupSetsNotSupported1 {
			get {
				return ResourceManager.GetString("ERROR_MultiBackupSetsNotSupported1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to No DB files info for the database {0}..
		/// </summary>
		internal static string ERROR_NoDbFilesInfo1 {
			get {
				return ResourceManager.GetString("ERROR_NoDbFilesInfo1", resourceCulture);
			}
		}
	}
}
