using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;
using Tortevik.SqlBak3.Common.Source;

using Tortevik.Utils.Json;


namespace Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

/// <summary>
/// The define backup source settings.
/// </summary>
[JsonPolymorphicConverter( "type" )]
[JsonKnownType( typeof( BackupJobMsSqlSettingsDc ), "mssql", "" )]
[JsonKnownType( typeof( BackupJobMySqlSettingsDc ), "mysql" )]
[JsonKnownType( typeof( BackupJobPgSqlSettingsDc ), "pgsql" )]
interface IBackupJobSourceSettingsDc: IJobSourceSettingsDc
{
	/// <summary>
	/// Kinds of source objects this job backs up.
	/// </summary>
	SourceObjectTypeEnum[] BackupItemTypes
	{
		get;
	}

	/// <summary>
	/// Event handlers are invoked before the backup starts.
	/// </summary>
	AbstractEventHandlerSettingsDc[] BeforeBackupStartedEventHandlers
	{
		get;
	}

	/// <summary>
	/// Event handlers are invoked after the backup finishes.
	/// </summary>
	AbstractEventHandlerSettingsDc[] AfterBackupFinishedEventHandlers
	{
		get;
	}

	/// <summary>
	/// Event handlers invoked after the uploads finish.
	/// </summary>
	AbstractEventHandlerSettingsDc[] AfterUploadsFinishedEventHandlers
	{
		get;
	}

	/// <summary>
	/// The only key here fixed for every source type; the other key names are properties that each
	/// implementation supplies.
	/// </summary>
	public const string AfterUploadsFinishedEventHandlers_JsonProperty = "after_uploads";

	/// <summary>
	/// Implementations supply these key names, so they can differ between source types.
	/// </summary>
	string BackupItems_JsonProperty
	{
		get;
	}

	string BackupItemTypes_JsonProperty
	{
		get;
	}

	string BeforeBackupStartedEventHandlers_JsonProperty
	{
		get;
	}

	string AfterBackupFinishedEventHandlers_JsonProperty
	{
		get;
	}
}
