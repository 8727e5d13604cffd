using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

/// <summary>
/// A backup job file: the sources whose databases are backed up, the storages the backups go to, and their compression.
/// </summary>
internal class BackupJobSettingsDc : AbstractJobSettingsDc
{
    public const string Compression_JsonProperty = "compression";

    [JsonPropertyName(Sources_JsonProperty)]
    public IBackupJobSourceSettingsDc[]? Sources { get; init; }

    [JsonPropertyName(Storages_JsonProperty)]
    public IBackupJobStorageSettingsDc[]? Storages { get; init; }

    [JsonPropertyName(Compression_JsonProperty)]
    public BackupJobCompressionSettingsDc? Compression { get; init; }

    /// <summary>
    /// Errors come out in this order: common job fields, sources, storages, then compression.
    /// Compression is skipped when absent.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(base.Validate(path),
        DcValidationHelper.ValidateItems(Sources, path, Sources_JsonProperty),
        DcValidationHelper.ValidateItems(Storages, path, Storages_JsonProperty),
        Compression?.Validate(JsonValidationHelper.CombineJsonPath(path, Compression_JsonProperty)) ?? []);
}
