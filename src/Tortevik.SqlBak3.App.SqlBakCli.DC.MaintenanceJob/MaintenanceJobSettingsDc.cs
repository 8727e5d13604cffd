using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;

/// <summary>
/// A maintenance job file: the sources and the scripts run on each of them.
/// </summary>
internal class MaintenanceJobSettingsDc : AbstractJobSettingsDc
{
    [JsonPropertyName(Sources_JsonProperty)]
    public IMaintenanceJobSourceSettingsDc[]? Sources { get; init; }

    /// <summary>
    /// Common job fields are validated before the sources, so their errors are listed first.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path)
        => base.Validate(path).Concat(DcValidationHelper.ValidateItems(Sources, path, Sources_JsonProperty));
}
