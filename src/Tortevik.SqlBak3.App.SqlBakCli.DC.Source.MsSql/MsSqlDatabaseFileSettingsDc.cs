using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;

/// <summary>
/// Class holds MsSql database file settings.
/// </summary>
internal class MsSqlDatabaseFileSettingsDc : IValidatableJson
{
    /// <summary>
    /// These constants serve both as the JSON keys and as the property names in validation results,
    /// so renaming one changes both.
    /// </summary>
    public const string LogicalName_JsonProperty = "logical_name";

    public const string PhysicalName_JsonProperty = "physical_name";

    /// <summary>
    /// Gets file logical name.
    /// </summary>
    [JsonPropertyName(LogicalName_JsonProperty)]
    public string LogicalName { get; init; } = null;


    /// <summary>
    /// Gets file physical name (patch to the file) - replace original name with it.
    /// </summary>
    [JsonPropertyName(PhysicalName_JsonProperty)]
    public string PhysicalName { get; init; } = null;


    /// <inheritdoc />
    public IEnumerable<JsonValidationResult> Validate(string path)
    {
        // Each name is checked on its own, so an entry missing both yields two results. An empty
        // string counts as missing.
        if (string.IsNullOrEmpty(LogicalName))
        {
            yield return JsonValidationHelper.RequiredValueNotSpecified(path, LogicalName_JsonProperty);
        }
        if (string.IsNullOrEmpty(PhysicalName))
        {
            yield return JsonValidationHelper.RequiredValueNotSpecified(path, PhysicalName_JsonProperty);
        }
    }
}
