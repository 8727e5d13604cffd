/*
 * Holds the storage settings that every job storage shares, as they are read from and written to
 * JSON. The property names come from the constants, and the same constants are passed to the
 * validation helpers as key names. The storage type is set only by a derived class through the
 * constructor and is left out of JSON. Validation reports problems in a fixed order: custom id,
 * then path, then backup-specific rules.
 */
using Tortevik.SqlBak3.Common.Storage;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Storage
{
  internal class AbstractJobStorageSettingsDc : IJobStorageSettingsDc
  {
    public const string StorageId_JsonProperty = "id";

    public const string CustomName_JsonProperty = "name";

    public const string Path_JsonProperty = "path";

    public const string ValidateFileChecksum_JsonProperty = "validate_file_checksum";

    [JsonPropertyName(StorageId_JsonProperty)]
    public string StorageId { get; init; } = default;

    [JsonPropertyName(CustomName_JsonProperty)]
    public string CustomName { get; init; } = default;

    [JsonPropertyName(Path_JsonProperty)]
    public string Path { get; init; } = default;

    [JsonPropertyName(ValidateFileChecksum_JsonProperty)]
    public bool ValidateFileChecksum { get; init; }

    // For the backup storages (IBackupJobStorageSettingsDc).
    [JsonPropertyName(BackupJob.IBackupJobStorageSettingsDc.IsEmergency_JsonProperty)]
    public bool IsEmergency { get; init; }

    [JsonPropertyName(BackupJob.IBackupJobStorageSettingsDc.KeepSettings_JsonProperty)]
    public BackupJob.StorageKeepSettingsDc[]? KeepSettings { get; init; }

    protected AbstractJobStorageSettingsDc(StorageTypeEnum storageType)
    {
      StorageType = storageType;
    }

    [JsonIgnore]
    public StorageTypeEnum StorageType { get; }

    /// <summary>
    /// This is an iterator, so nothing runs until the results are enumerated. The id is checked
    /// only when it is present. Only a null Path gives a required-value result; an empty string
    /// counts as set. Backup rules apply only when the instance also implements
    /// IBackupJobStorageSettingsDc.
    /// </summary>
    public virtual IEnumerable<JsonValidationResult> Validate(string path)
    {
      if (StorageId != default)
      {
        foreach (var vr in Validation.DcValidationHelper.ValidateCustomId(StorageId, path, StorageId_JsonProperty))
        {
          yield return vr;
        }
      }

      if (Path == default)
      {
        yield return JsonValidationHelper.RequiredValueNotSpecified(path, Path_JsonProperty);
      }

      if (this is BackupJob.IBackupJobStorageSettingsDc backupStorage)
      {
        foreach (var vr in Validation.DcValidationHelper.Validate(backupStorage, path))
        {
          yield return vr;
        }
      }
    }
  }
}
