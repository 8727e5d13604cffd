/*
 * Lists the MySQL client programs, plus shared connection options, used as lookup keys.
 */
namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

internal enum MySqlProgramEnum : short
{
  CommonConnection,
  MySql,
  MySqlDump,
  MySqlBinLog,
  MySqlConfigEditor,
}
