using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;

using Tortevik.Utils.Json;


namespace Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;

/// <summary>
/// The define restore source settings.
/// </summary>
[JsonPolymorphicConverter( "type" )]
[JsonKnownType( typeof( RestoreJobMsSqlSettingsDc ), "mssql", "" )]
[JsonKnownType( typeof( RestoreJobMySqlSettingsDc ), "mysql" )]
[JsonKnownType( typeof( RestoreJobPgSqlSettingsDc ), "pgsql" )]
interface IRestoreJobSourceSettingsDc: IJobSourceSettingsDc
{
	/// <summary>
	/// Fixed keys shared by every restore source type; the handler and item keys below come from
	/// each implementation.
	/// </summary>
	public const string RestoreFolder_JsonProperty = "restore_folder";

	public const string BackupsSourceId_JsonProperty = "backups_source_id";

	/// <summary>
	/// Folder the restore uses for this source.
	/// </summary>
	string RestoreFolder
	{
		get;
	}

	/// <summary>
	/// The ID of the backup, e.g. mssql1, pgsql1, or other.
	/// </summary>
	string BackupsSourceId
	{
		get;
	}

	/// <summary>
	/// Event handlers are invoked before the restore starts.
	/// </summary>
	AbstractEventHandlerSettingsDc[] BeforeRestoreStartedEventHandlers
	{
		get;
	}

	/// <summary>
	/// Event handlers are invoked after the restore finishes.
	/// </summary>
	AbstractEventHandlerSettingsDc[] AfterRestoreFinishedEventHandlers
	{
		get;
	}

	/// <summary>
	/// Implementations supply these key names, so they can differ between source types.
	/// </summary>
	string BeforeRestoreStartedEventHandlers_JsonProperty
	{
		get;
	}

	string AfterRestoreFinishedEventHandlers_JsonProperty
	{
		get;
	}

	string RestoreItems_JsonProperty
	{
		get;
	}
}
