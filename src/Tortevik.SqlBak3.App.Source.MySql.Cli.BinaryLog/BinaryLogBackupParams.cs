/*
 * Pairs the MySQL database to back up with its target backup folder.
 */
namespace Tortevik.SqlBak3.App.Source.MySql.Cli.BinaryLog;

internal class BinaryLogBackupParams
{
    public required MySqlDatabase Database { get; init; }
    public required string BackupFolder { get; init; }
}
