namespace Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;

/// <summary>
/// The generic <see cref="IBackupJobSourceSettingsDc"/>.
/// </summary>
/// <typeparam name="T"></typeparam>
interface IBackupJobSourceSettingsDc<T> : IBackupJobSourceSettingsDc
	where T: AbstractObjectBackupSettingsDc
{
	/// <summary>
	/// Items to back up, typed by the source implementation.
	/// </summary>
	T[] BackupItems
	{
		get;
	}
}
