/*
 * Declares the settings contract for a maintenance job's database source: the common source
 * settings plus a list of maintenance handlers. Its attributes pair "type" values mssql, mysql and
 * pgsql with three concrete classes. The mssql class is also listed under an empty string.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;
using Tortevik.Utils.Json;


namespace Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;

/// <summary>
/// The define backup source settings in the maintenance job.
/// </summary>
[JsonPolymorphicConverter( "type" )]
[JsonKnownType( typeof( MaintenanceJobMsSqlSettingsDc ), "mssql", "" )]
[JsonKnownType( typeof( MaintenanceJobMySqlSettingsDc ), "mysql" )]
[JsonKnownType( typeof( MaintenanceJobPgSqlSettingsDc ), "pgsql" )]
interface IMaintenanceJobSourceSettingsDc: IJobSourceSettingsDc
{
	/// <summary>
	/// Handlers for this source, read from the maintenance_handlers key declared below.
	/// </summary>
	AbstractMaintenanceHandlerSettingsDc[] MaintenanceHandlers
	{
		get;
	}

	public const string MaintenanceHandlers_JsonProperty = "maintenance_handlers";
}
