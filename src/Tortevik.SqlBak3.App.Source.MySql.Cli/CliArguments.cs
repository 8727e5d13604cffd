/*
 * Holds option names for the MySQL client programs; callers prepend Prefix, so Host becomes
 * --host. The top-level names are shared connection options, and each nested class holds the
 * options of one program: mysql, mysqlbinlog, mysql_config_editor or mysqldump.
 */
namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

internal static class CliArguments
{
  internal const string Prefix = "--";

  internal const string DefaultsExtraFile = "defaults-extra-file";
  internal const string Host = "host";
  internal const string Port = "port";
  internal const string User = "user";
  internal const string Password = "password";
  internal const string LoginPath = "login-path";
  internal const string MaxAllowedPacket = "max-allowed-packet";
  internal const string Version = "version";

  internal static class MySql
  {
    internal const string ConnectTimeout = "connect-timeout";
    internal const string Execute = "execute";
    internal const string Xml = "xml";
  }

  internal static class MySqlBinaryLog
  {
    internal const string Database = "database";
    internal const string DisableLogBin = "disable-log-bin";
    /// <summary>
    /// In mysqlbinlog this makes the output a byte copy of each log, and result-file becomes a name
    /// prefix.
    /// </summary>
    internal const string Raw = "raw";
    internal const string ReadFromRemoteServer = "read-from-remote-server";
    internal const string ResultFile = "result-file";
    /// <summary>
    /// mysqlbinlog accepts this option more than once; the restore command can pass two rules in
    /// one run.
    /// </summary>
    internal const string RewriteDatabase = "rewrite-db";
    internal const string StartPosition = "start-position";
  }

  internal static class MySqlConfigEditor
  {
    internal const string Print = "print";
  }

  internal static class MySqlDump
  {
    /// <summary>
    /// Same text as MySqlBinaryLog.ResultFile, kept separately for mysqldump.
    /// </summary>
    internal const string ResultFile = "result-file";
    internal const string Databases = "databases";
    internal const string IncludeColumnStatistics = "column-statistics";
    internal const string IncludeEvents = "events";
    internal const string WriteHexAsBlob = "hex-blob";
    internal const string LockTabes = "lock-tables";
    internal const string UseSingleTransaction = "single-transaction";
    internal const string DefaultCharacterSet = "default-character-set";
    internal const string SourceData = "source-data";
    internal const string MasterData = "master-data";
    internal const string Routines = "routines";
    internal const string NoData = "no-data";
    internal const string DumpDate = "dump-date";
  }
}
