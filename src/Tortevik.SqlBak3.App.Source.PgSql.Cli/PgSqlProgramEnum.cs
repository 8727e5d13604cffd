/*
 * Identifies which PostgreSQL client program to locate or run; None names no program.
 */
namespace Tortevik.SqlBak3.App.Source.PgSql.Cli;

internal enum PgSqlProgramEnum : short
{
  None,
  PgSql,
  PgDump,
}
