/*
 * Reads one retention rule: a backup kind with optional days and hours. Validate rejects the
 * Unknown kind and negative counts and skips null counts.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

/// <summary>
/// How long a storage keeps the backups of one kind; with no duration it keeps them all.
/// </summary>
internal class StorageKeepSettingsDc : IValidatableJson
{
    public const string BackupKind_JsonProperty = "backup_kind";
    public const string Days_JsonProperty = "days";
    public const string Hours_JsonProperty = "hours";

    [JsonPropertyName(BackupKind_JsonProperty)]
    [JsonConverter(typeof(JsonEnumConverter))]
    public BackupKindEnum BackupKind { get; init; }

    [JsonPropertyName(Days_JsonProperty)]
    public int? Days { get; init; }

    [JsonPropertyName(Hours_JsonProperty)]
    public int? Hours { get; init; }

    /// <summary>
    /// Each count is checked on its own. For example, days 3 with hours -1 reports only hours.
    /// </summary>
    public IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(
        JsonValidationHelper.ValidateEnumValue(BackupKind, BackupKindEnum.Unknown, path, BackupKind_JsonProperty),
        Days is int days ? JsonValidationHelper.ValidateMinValue(days, 0, false, path, Days_JsonProperty) : [],
        Hours is int hours ? JsonValidationHelper.ValidateMinValue(hours, 0, false, path, Hours_JsonProperty) : []);
}
