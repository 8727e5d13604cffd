/*
 * Declares the settings contract for the storage a restore job takes backups from. It adds only a
 * JSON key name to the common storage settings. Its attributes pair the "type" values folder, ftp,
 * sftp and backblaze_b2 with four restore settings classes.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.BackblazeB2;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Folder;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Ftp;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Sftp;
using Tortevik.Utils.Json;


namespace Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;

/// <summary>
/// The define restore source settings.
/// </summary>
[JsonPolymorphicConverter( "type" )]
[JsonKnownType( typeof( RestoreJobFolderSettingsDc ), "folder" )]
[JsonKnownType( typeof( RestoreJobFtpSettingsDc ), "ftp" )]
[JsonKnownType( typeof( RestoreJobSftpSettingsDc ), "sftp" )]
[JsonKnownType( typeof( RestoreJobBackblazeB2SettingsDc ), "backblaze_b2" )]
interface IRestoreJobStorageSettingsDc: IJobStorageSettingsDc
{
	/// <summary>
	/// This interface declares only the key name; it has no matching property.
	/// </summary>
	public const string DownloadThreadsCount_JsonProperty = "download_threads_count";
}
