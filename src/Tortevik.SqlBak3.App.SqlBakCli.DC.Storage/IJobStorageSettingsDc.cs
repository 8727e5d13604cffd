using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils.Json;


namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Storage;

/// <summary>
/// Common members of backup and restore storage settings.
/// </summary>
interface IJobStorageSettingsDc: IValidatableJson
{
	StorageTypeEnum StorageType
	{
		get;
	}

	/// <summary>
	/// Some unique identification that can be used to metadata storages as a source of backup.
	/// </summary>
	string StorageId
	{
		get;
	}

	string? CustomName
	{
		get;
	}
}
