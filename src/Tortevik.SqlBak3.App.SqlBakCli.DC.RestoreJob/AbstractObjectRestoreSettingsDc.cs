/*
 * Reads the names of a database to restore: whose backups to use and the name to restore under.
 * The two names are never compared, so they may be equal or differ.
 */
using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;

/// <summary>
/// An object (database) to restore: whose backups, and under which name.
/// </summary>
internal abstract class AbstractObjectRestoreSettingsDc : IValidatableJson
{
    public const string SourceObjectName_JsonProperty = "source_name";

    public const string TargetObjectName_JsonProperty = "target_name";

    [JsonPropertyName(SourceObjectName_JsonProperty)]
    public string? SourceObjectName { get; init; }

    [JsonPropertyName(TargetObjectName_JsonProperty)]
    public string? TargetObjectName { get; init; }

    /// <summary>
    /// Each name is checked on its own, so a blank source and a blank target give two results under
    /// the same path.
    /// </summary>
    public virtual IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(
        string.IsNullOrWhiteSpace(SourceObjectName) ? [JsonValidationHelper.RequiredValueNotSpecified(path, SourceObjectName_JsonProperty)] : [],
        string.IsNullOrWhiteSpace(TargetObjectName) ? [JsonValidationHelper.RequiredValueNotSpecified(path, TargetObjectName_JsonProperty)] : []);
}
