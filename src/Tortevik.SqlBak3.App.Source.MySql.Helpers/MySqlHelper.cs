using System.Text;
using Tortevik.SqlBak3.App.Source.MySql.Cli;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Source.MySql.Helpers;

/// <summary>
/// Names and escaping for the MySQL programs' command lines (the values go between double quotes in the shell).
/// </summary>
internal static class MySqlHelper
{
  /// <summary>
  /// The system databases include the information databases.
  /// </summary>
  internal static IEnumerable<string> EnumerateSystemDatabases() => ["mysql", "sys", .. EnumerateInformationDatabases()];

  internal static IEnumerable<string> EnumerateInformationDatabases() => ["information_schema", "performance_schema"];

  /// <summary>
  /// Case is ignored, so "MySQL" and "SYS" count as system databases.
  /// </summary>
  internal static SourceObjectTypeEnum GetObjectTypeByName(string name) =>
    EnumerateSystemDatabases().Contains(name, StringComparer.OrdinalIgnoreCase) ? SourceObjectTypeEnum.MySQL_System : SourceObjectTypeEnum.MySQL_Custom;

  internal static string EscapeSourceFilePathArgumentValue(string filePath, MySqlProgramEnum programName) =>
    EscapeConsoleFilePathArgumentValue(filePath, programName);

  internal static string EscapeConsoleFilePathArgumentValue(string filePath, MySqlProgramEnum programName) =>
    EscapeConsoleArgumentValue(filePath, programName);

  /// <param name="preserveConsoleWildcard">Kept for the callers: between double quotes no shell expands wildcards.</param>
  /// <param name="isSingleQuote">The value is also a SQL string between single quotes.</param>
  internal static string EscapeConsoleArgumentValue(string str, MySqlProgramEnum programName, bool preserveConsoleWildcard = true, bool isSingleQuote = false)
  {
    // Backslashes are doubled before quotes are escaped; in the reverse order the backslash added
    // before each quote would be doubled too. For example, O'Brien becomes O\'Brien.
    if (isSingleQuote)
    {
      str = str.Replace(@"\", @"\\").Replace("'", @"\'");
    }

    var result = new StringBuilder(str.Length);
    foreach (var c in str)
    {
      // Outside Windows a shell still expands \, $ and ` inside double quotes, so these are
      // escaped there too; a$b becomes a\$b. On Windows only " is escaped.
      if (c == '"' || (!OperatingSystem.IsWindows() && c is '\\' or '$' or '`'))
      {
        result.Append('\\');
      }
      result.Append(c);
    }
    return result.ToString();
  }

  /// <summary>
  /// Escapes a name written between backticks in a dump file.
  /// </summary>
  internal static string EscapeObjectNameFile(string name) => name.Replace("`", "``");
}

internal static class MySqlCliHelper
{
  internal const string ConsoleArgumentNamePrefix = CliArguments.Prefix;
}
