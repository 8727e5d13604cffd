/*
 * Describes a local or network folder as job storage for backup and restore jobs. The shared base
 * fixes the storage type to Folder and adds an optional login. Neither subclass adds anything
 * beyond its job interface.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Folder;

/// <summary>
/// A local or network folder; the user logs into a network share.
/// </summary>
internal abstract class AbstractFolderSettingsDc() : AbstractJobStorageSettingsDc(StorageTypeEnum.Folder)
{
    [JsonPropertyName("user_name")]
    public string? UserName { get; init; }

    /// <summary>
    /// Read and written through the protected-string converter.
    /// </summary>
    [JsonPropertyName("user_password")]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? UserPassword { get; init; }
}

internal class BackupJobFolderSettingsDc : AbstractFolderSettingsDc, IBackupJobStorageSettingsDc;

internal class RestoreJobFolderSettingsDc : AbstractFolderSettingsDc, IRestoreJobStorageSettingsDc;
