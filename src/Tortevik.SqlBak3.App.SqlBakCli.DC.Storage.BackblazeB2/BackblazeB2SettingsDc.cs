/*
 * Describes a B2 bucket used as job storage, with one subclass for backup jobs and one for restore
 * jobs. The shared base fixes the storage type, sets the checksum default, and carries the
 * credentials and bucket name. Each subclass adds its thread count. Validation runs up the chain:
 * the job storage base first, then the credential and bucket checks, then the subclass's thread
 * range.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.SqlBak3.Common.Storage.BackblazeB2;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.BackblazeB2;

/// <summary>
/// A Backblaze B2 bucket; <c>path</c> is the folder in it.
/// </summary>
internal abstract class AbstractBackblazeB2SettingsDc : AbstractJobStorageSettingsDc
{
    public const string AccessKeyId_JsonProperty = "access_key_id";
    public const string AccessKey_JsonProperty = "access_key";
    public const string BucketName_JsonProperty = "bucket_name";

    /// <summary>
    /// ValidateFileChecksum is not declared in this class, so its B2 default is assigned here in
    /// the constructor rather than by an initializer.
    /// </summary>
    protected AbstractBackblazeB2SettingsDc() : base(StorageTypeEnum.BackblazeB2)
    {
        ValidateFileChecksum = BackblazeB2Defaults.ValidateFileChecksum;
    }

    [JsonPropertyName(AccessKeyId_JsonProperty)]
    public string? AccessKeyId { get; init; }

    [JsonPropertyName(AccessKey_JsonProperty)]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? AccessKey { get; init; }

    [JsonPropertyName(BucketName_JsonProperty)]
    public string? BucketName { get; init; }

    /// <summary>
    /// Whitespace-only values count as missing. With all three empty, the result holds three
    /// required-value entries after the base results.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(base.Validate(path),
        string.IsNullOrWhiteSpace(AccessKeyId) ? [JsonValidationHelper.RequiredValueNotSpecified(path, AccessKeyId_JsonProperty)] : [],
        string.IsNullOrWhiteSpace(AccessKey) ? [JsonValidationHelper.RequiredValueNotSpecified(path, AccessKey_JsonProperty)] : [],
        string.IsNullOrWhiteSpace(BucketName) ? [JsonValidationHelper.RequiredValueNotSpecified(path, BucketName_JsonProperty)] : []);
}

internal class BackupJobBackblazeB2SettingsDc : AbstractBackblazeB2SettingsDc, IBackupJobStorageSettingsDc
{
    public const string UploadThreadsCount_JsonProperty = "upload_threads_count";

    /// <summary>
    /// Validate keeps it between the B2 minimum and maximum upload thread counts.
    /// </summary>
    [JsonPropertyName(UploadThreadsCount_JsonProperty)]
    public int UploadThreadsCount { get; init; } = BackblazeB2Defaults.UploadThreadsCount;

    public override IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(base.Validate(path),
        JsonValidationHelper.ValidateRange(UploadThreadsCount, BackblazeB2Defaults.MinUploadThreadsCount, BackblazeB2Defaults.MaxUploadThreadsCount, path, UploadThreadsCount_JsonProperty));
}

internal class RestoreJobBackblazeB2SettingsDc : AbstractBackblazeB2SettingsDc, IRestoreJobStorageSettingsDc
{
    [JsonPropertyName(IRestoreJobStorageSettingsDc.DownloadThreadsCount_JsonProperty)]
    public int DownloadThreadsCount { get; init; } = BackblazeB2Defaults.DownloadThreadsCount;

    /// <summary>
    /// The key name comes from the restore storage interface rather than this class. The count must
    /// lie within the B2 download thread limits, and its result follows the base results.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path) => base.Validate(path).Concat(
        JsonValidationHelper.ValidateRange(DownloadThreadsCount, BackblazeB2Defaults.MinDownloadThreadsCount, BackblazeB2Defaults.MaxDownloadThreadsCount, path, IRestoreJobStorageSettingsDc.DownloadThreadsCount_JsonProperty));
}
