/*
 * Application-wide PostgreSQL setting: the folder that holds backups.
 */
namespace Tortevik.SqlBak3.App.Source.PgSql;

public interface IPgSqlAppSettings
{
  string BackupFolder { get; }
}
