/*
 * Declares the settings contract for where a backup job writes its backups. It extends the common
 * storage settings with an emergency flag and retention entries. Its attributes pair the "type"
 * values folder, ftp, sftp and backblaze_b2 with four concrete settings classes.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.BackblazeB2;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Folder;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Ftp;
using Tortevik.Utils.Json;


namespace Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

/// <summary>
/// The define backup destination settings.
/// </summary>
[JsonPolymorphicConverter( "type" )]
[JsonKnownType( typeof( BackupJobFolderSettingsDc ), "folder" )]
[JsonKnownType( typeof( BackupJobFtpSettingsDc ), "ftp" )]
[JsonKnownType( typeof( Storage.Sftp.BackupJobSftpSettingsDc ), "sftp" )]
[JsonKnownType( typeof( BackupJobBackblazeB2SettingsDc ), "backblaze_b2" )]
interface IBackupJobStorageSettingsDc: IJobStorageSettingsDc
{
	/// <summary>
	/// Tells if the storage is emergency.
	/// </summary>
	bool IsEmergency
	{
		get;
	}

	/// <summary>
	/// Retention entries for this storage, read from the keep_settings key declared below.
	/// </summary>
	StorageKeepSettingsDc[] KeepSettings
	{
		get;
	}

	/// <summary>
	/// Key names are held as constants here, so code that reads these properties can use the same
	/// spelling.
	/// </summary>
	public const string IsEmergency_JsonProperty = "is_emergency";

	public const string KeepSettings_JsonProperty = "keep_settings";
}
