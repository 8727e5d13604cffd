/*
 * Exposes the backup folder setting for MySQL sources.
 */
namespace Tortevik.SqlBak3.App.Source.MySql;

public interface IMySqlAppSettings
{
  string BackupFolder { get; }
}
