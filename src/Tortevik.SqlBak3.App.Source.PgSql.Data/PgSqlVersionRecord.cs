namespace Tortevik.SqlBak3.App.Source.PgSql.Data;

/// <summary>
/// The row of <c>SELECT version() AS Version;</c>.
/// </summary>
internal class PgSqlVersionRecord
{
  /// <summary>
  /// The raw text of version(). It is parsed by Parse.
  /// </summary>
  public string? Version { get; set; }
}

/// <summary>
/// A row of <c>pg_database</c>.
/// </summary>
internal class PgSqlDatabaseRecord
{
  /// <summary>
  /// The value is never null, even before a row is read.
  /// </summary>
  public string DatName { get; set; } = string.Empty;

  /// <param name="escapedName">The database name escaped for a quoted SQL string on the command line.</param>
  public static string GetSelectItemCommandText(string escapedName) => $"SELECT datname FROM pg_database WHERE datname = '{escapedName}';";
}
