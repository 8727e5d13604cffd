/*
 * Validate runs the base checks, then each source and storage item under its JSON property, then
 * the decompression section under its own combined path. A missing decompression section adds no
 * results. The section's password uses the same JSON name as the backup compression password.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Restore;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;

/// <summary>
/// A restore job file: the sources whose databases are restored from the backups in the storages.
/// </summary>
internal class RestoreJobSettingsDc : AbstractJobSettingsDc
{
    public const string Decompression_JsonProperty = "decompression";

    [JsonPropertyName(Sources_JsonProperty)]
    public IRestoreJobSourceSettingsDc[]? Sources { get; init; }

    [JsonPropertyName(Storages_JsonProperty)]
    public IRestoreJobStorageSettingsDc[]? Storages { get; init; }

    [JsonPropertyName(Decompression_JsonProperty)]
    public RestoreJobDecompressionSettingsDc? Decompression { get; init; }

    public override IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(base.Validate(path),
        DcValidationHelper.ValidateItems(Sources, path, Sources_JsonProperty),
        DcValidationHelper.ValidateItems(Storages, path, Storages_JsonProperty),
        Decompression?.Validate(JsonValidationHelper.CombineJsonPath(path, Decompression_JsonProperty)) ?? []);
}

/// <summary>
/// How archived backups are extracted.
/// </summary>
internal class RestoreJobDecompressionSettingsDc : IValidatableJson
{
    public const string PreferredArchiveEngine_JsonProperty = "preferred_archive_engine";

    /// <summary>
    /// Comes from RestoreDefaults when the key is absent.
    /// </summary>
    [JsonPropertyName(PreferredArchiveEngine_JsonProperty)]
    [JsonConverter(typeof(JsonEnumConverter))]
    public ArchiveEngineEnum PreferredArchiveEngine { get; init; } = RestoreDefaults.RestoreJobDefaults.PreferredArchiveEngine;

    [JsonPropertyName(BackupJob.BackupJobCompressionSettingsDc.Password_JsonProperty)]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? Password { get; init; }

    /// <summary>
    /// Only the preferred engine is validated. The password is read through the protected-string
    /// converter but is not checked.
    /// </summary>
    public IEnumerable<JsonValidationResult> Validate(string path)
        => DcValidationHelper.ValidateArchiveEngine(PreferredArchiveEngine, path, PreferredArchiveEngine_JsonProperty);
}
