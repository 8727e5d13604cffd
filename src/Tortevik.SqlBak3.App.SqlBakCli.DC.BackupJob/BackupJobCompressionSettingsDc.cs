/*
 * Validate joins the engine and level checks with the volume size and password checks. The last
 * two run only when their values are set. IsEnabled is not checked, and the defaults come from
 * BackupJobDefaults.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.Utils.Json;
using static Tortevik.SqlBak3.Common.Backup.BackupDefaults;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

/// <summary>
/// How the backups are put into archives before they are uploaded.
/// </summary>
internal class BackupJobCompressionSettingsDc : IValidatableJson
{
    public const string ArchiveEngine_JsonProperty = "archive_engine";
    public const string CompressionLevel_JsonProperty = "compression_level";
    public const string MaxVolumeSizeMB_JsonProperty = "max_volume_size_mb";
    public const string Password_JsonProperty = "password";

    [JsonPropertyName(ArchiveEngine_JsonProperty)]
    [JsonConverter(typeof(JsonEnumConverter))]
    public ArchiveEngineEnum ArchiveEngine { get; init; } = BackupJobDefaults.ArchiveEngine;

    [JsonPropertyName("is_enabled")]
    public bool IsEnabled { get; init; } = BackupJobDefaults.IsCompressionEnabled;

    [JsonPropertyName(CompressionLevel_JsonProperty)]
    [JsonConverter(typeof(JsonEnumConverter))]
    public CompressionLevelEnum CompressionLevel { get; init; } = BackupJobDefaults.CompressionLevel;

    /// <summary>
    /// Splits the archive into volumes of this many megabytes; null for one volume.
    /// </summary>
    [JsonPropertyName(MaxVolumeSizeMB_JsonProperty)]
    public int? MaxVolumeSizeMB { get; init; }

    /// <summary>
    /// Read through JsonProtectedStringConverter over StringProtector. Validate checks the value
    /// that the converter produced.
    /// </summary>
    [JsonPropertyName(Password_JsonProperty)]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? Password { get; init; }

    /// <summary>
    /// A null volume size is not checked, while a set size below 1, such as 0, is reported. An
    /// empty password is still passed to ValidateArchivePassword, since only null skips that check.
    /// </summary>
    public IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(
        DcValidationHelper.ValidateArchiveEngine(ArchiveEngine, path, ArchiveEngine_JsonProperty),
        JsonValidationHelper.ValidateEnumValue(CompressionLevel, path, CompressionLevel_JsonProperty),
        MaxVolumeSizeMB is int size ? JsonValidationHelper.ValidateMinValue(size, 1, false, path, MaxVolumeSizeMB_JsonProperty) : [],
        Password != null ? DcValidationHelper.ValidateArchivePassword(Password, path, Password_JsonProperty) : []);
}
