/*
 * Drops or creates a database by running the mysql program, quoting the name as a backtick
 * identifier and then escaping it for a double-quoted shell argument.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.MySql.Cli;

namespace Tortevik.SqlBak3.App.Source.MySql.Helpers;

internal static class MySqlDatabaseHelper
{
  public static Task DropDatabaseAsync(MySqlConnection connection, string databaseName, ILogger? logger, CancellationToken cancellationToken = default) =>
    new MySqlCommand(connection, $"DROP DATABASE IF EXISTS {QuoteObjectName(databaseName)};", logger).ExecuteAsync(cancellationToken);

  public static Task CreateDatabaseAsync(MySqlConnection connection, string databaseName, ILogger? logger, CancellationToken cancellationToken = default) =>
    new MySqlCommand(connection, $"CREATE DATABASE {QuoteObjectName(databaseName)};", logger).ExecuteAsync(cancellationToken);

  /// <summary>
  /// Example: a`b becomes `a``b`; off Windows each backtick is also backslash-escaped, giving
  /// \`a\`\`b\`.
  /// </summary>
  private static string QuoteObjectName(string name) =>
    MySqlHelper.EscapeConsoleArgumentValue($"`{MySqlHelper.EscapeObjectNameFile(name)}`", MySqlProgramEnum.MySql);
}
