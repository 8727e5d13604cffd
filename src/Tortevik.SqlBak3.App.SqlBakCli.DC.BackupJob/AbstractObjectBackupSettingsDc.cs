using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

/// <summary>
/// An object (database) to back up: its name as a plain string, or an object with the name.
/// </summary>
internal abstract class AbstractObjectBackupSettingsDc : IValidatableJson
{
    public const string ObjectName_JsonProperty = "name";

    [JsonPropertyName(ObjectName_JsonProperty)]
    public string? ObjectName { get; init; }

    /// <summary>
    /// A name that is null, empty or only whitespace is reported as missing.
    /// </summary>
    public virtual IEnumerable<JsonValidationResult> Validate(string path)
        => string.IsNullOrWhiteSpace(ObjectName) ? [JsonValidationHelper.RequiredValueNotSpecified(path, ObjectName_JsonProperty)] : [];
}
