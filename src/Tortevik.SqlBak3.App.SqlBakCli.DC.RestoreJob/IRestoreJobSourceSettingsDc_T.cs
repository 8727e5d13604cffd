namespace Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;

/// <summary>
/// The generic <see cref="IRestoreJobSourceSettingsDc"/>.
/// </summary>
/// <typeparam name="T"></typeparam>
interface IRestoreJobSourceSettingsDc<T> : IRestoreJobSourceSettingsDc
	where T: AbstractObjectRestoreSettingsDc
{
	/// <summary>
	/// Items to restore, typed by the source implementation.
	/// </summary>
	T[] RestoreItems
	{
		get;
	}
}
