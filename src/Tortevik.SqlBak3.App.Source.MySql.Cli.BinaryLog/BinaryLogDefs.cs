/*
 * Holds the names of the log_bin and binlog_format server variables and the text values they may
 * hold, kept in one place for reuse.
 */
namespace Tortevik.SqlBak3.App.Source.MySql.Cli.BinaryLog;

internal static class BinaryLogDefs
{
  internal const string BinaryLogFormatStatement = "STATEMENT";
  internal const string BinaryLogFormatRow = "ROW";
  internal const string BinaryLogFormatMixed = "MIXED";

  internal const string BinaryLogStatusOff = "OFF";
  internal const string BinaryLogStatusOn = "ON";

  internal const string BinaryLogVarName = "log_bin";
  internal const string BinaryLogFormatVarName = "binlog_format";
}
