using Tortevik.SqlBak3.Common.Source;
using Tortevik.Utils.Json;


namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source;

/// <summary>
/// Common members of backup, restore and maintenance source settings.
/// </summary>
internal interface IJobSourceSettingsDc: IValidatableJson
{
	SourceTypeEnum SourceType
	{
		get;
	}

	/// <summary>
	/// Some unique identification that can be used to metadata storages as a source of backup.
	/// </summary>
	string SourceId
	{
		get;
	}

	string? CustomName
	{
		get;
	}
}
