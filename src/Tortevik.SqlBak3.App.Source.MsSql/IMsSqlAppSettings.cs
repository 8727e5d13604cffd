/*
 * Supplies one setting: the backup folder path as a string.
 */
namespace Tortevik.SqlBak3.App.Source.MsSql
{
	public interface IMsSqlAppSettings
	{
		string BackupFolder {get;}
	}
}
