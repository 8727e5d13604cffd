using System.Text.Json.Serialization;
using Tortevik.Utils.Json;
using Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;

/// <summary>
/// Class holds maintenance MySql job source settings.
/// </summary>
internal class MaintenanceJobMySqlSettingsDc : AbstractMySqlSettingsDc, IMaintenanceJobSourceSettingsDc
{

    /// <summary>
    /// Gets maintenance handlers.
    /// </summary>
    [JsonPropertyName("maintenance_handlers")]
    public AbstractMaintenanceHandlerSettingsDc[] MaintenanceHandlers { get; init; } = null;


    /// <inheritdoc />
    public override IEnumerable<JsonValidationResult> Validate(string path)
        => base.Validate(path).Concat(DcValidationHelper.Validate(this as IMaintenanceJobSourceSettingsDc, path));
}
