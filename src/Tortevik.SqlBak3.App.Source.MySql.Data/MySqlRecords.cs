using Tortevik.SqlBak3.Common.Source.MySql;

namespace Tortevik.SqlBak3.App.Source.MySql.Data;

/// <summary>
/// The row of <c>SELECT @@version AS Version, @@version_comment AS Comment, @@version_compile_os AS Os;</c>.
/// </summary>
internal class MySqlVersionRecord
{
  /// <summary>
  /// Property names match the column aliases of the query, and every value may be null.
  /// </summary>
  public string? Version { get; set; }

  public string? Comment { get; set; }

  public string? Os { get; set; }
}

/// <summary>
/// A row of <c>SHOW VARIABLES</c>.
/// </summary>
internal class MySqlVariableRecord
{
  /// <summary>
  /// Property names match the columns of SHOW VARIABLES.
  /// </summary>
  public string? Variable_Name { get; set; }

  public string? Value { get; set; }

  public static string GetSelectItemsByNameCommandText(params string[] names) =>
    $"SHOW VARIABLES WHERE Variable_name IN ({string.Join(',', names.Select(x => $"'{x}'"))});";
}

/// <summary>
/// A row of <c>SHOW BINARY LOGS</c>.
/// </summary>
internal class MySqlBinaryLogRecord
{
  /// <summary>
  /// Stays empty until it is filled from a row.
  /// </summary>
  public string Log_name { get; set; } = string.Empty;

  public long File_size { get; set; }

  public MySqlBinaryLogIndexInfo CreateIndexInfo() => new(Log_name);
}

/// <summary>
/// A row of <c>information_schema.SCHEMATA</c>.
/// </summary>
internal class MySqlDatabaseRecord
{
  /// <summary>
  /// Matches the SCHEMA_NAME AS Name alias.
  /// </summary>
  public string Name { get; set; } = string.Empty;

  /// <param name="escapedName">The database name escaped for a quoted SQL string on the command line.</param>
  public static string GetSelectItemCommandText(string escapedName) => $"SELECT SCHEMA_NAME AS Name FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '{escapedName}';";
}
