/*
 * Adds a list of maintenance handlers, read from "maintenance_handlers", to the PostgreSQL
 * connection settings, and validates the connection checks first and DcValidationHelper's job
 * checks after them.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.Utils.Json;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;

internal class MaintenanceJobPgSqlSettingsDc : AbstractPgSqlSettingsDc, IMaintenanceJobSourceSettingsDc
{
   [JsonPropertyName("maintenance_handlers")]
   public AbstractMaintenanceHandlerSettingsDc[]? MaintenanceHandlers { get; init; } = null;

   public override IEnumerable<JsonValidationResult> Validate(string path)
   {
      return base.Validate(path).Concat(DcValidationHelper.Validate(this, path));
   }
}
