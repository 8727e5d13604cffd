/*
 * Reads a plain pg_dump file in two passes. ReadEncodingAsync scans the header for the client
 * encoding and stops at the first \connect line. LoadAsync then reads the file again in that
 * encoding to find the database name and whether the dump drops or creates the database, and it
 * stops at the first line its use-database pattern matches.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Source.PgSql;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Dump;

/// <summary>
/// What a plain pg_dump file says about its database, read from its lines up to <c>\connect</c>.
/// </summary>
internal sealed record DumpFileInfo(string? DatabaseName, bool HasDropDatabase, bool HasCreateDatabase)
{
    /// <summary>
    /// The encoding of the dump's <c>SET client_encoding</c> line (UTF-8 without one).
    /// </summary>
    public static async Task<Encoding> ReadEncodingAsync(string path, ILogger? logger, CancellationToken cancellationToken)
    {
        // ASCII is enough to find the encoding line before the real encoding is known; non-ASCII
        // bytes decode as '?' and do not affect the match.
        using var reader = new StreamReader(path, Encoding.ASCII);
        while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line && !line.StartsWith(@"\connect", StringComparison.Ordinal))
        {
            var match = DumpDefsRegexs.GetCodePageNameRegex().Match(line);
            if (match.Success)
            {
                var codePage = match.Groups[DumpDefsRegexs.CodePageNameRegexGroupName].Value;
                var encodingName = PgSqlDefaults.EnumerateCharSets().FirstOrDefault(x => string.Equals(x.PgName, codePage, StringComparison.OrdinalIgnoreCase)).WinName;
                logger?.LogDebug("The dump file \"{path}\" is in the \"{codePage}\" client encoding.", path, codePage);
                // A missing or "utf-8" name gives UTF-8 without a byte-order mark; any other name
                // is looked up with Encoding.GetEncoding.
                return encodingName is null or "utf-8" ? new UTF8Encoding(false) : Encoding.GetEncoding(encodingName);
            }
        }
        return new UTF8Encoding(false);
    }

    public static async Task<DumpFileInfo> LoadAsync(string path, Encoding encoding, ILogger? logger, CancellationToken cancellationToken)
    {
        var result = new DumpFileInfo(null, false, false);
        using var reader = new StreamReader(path, encoding);
        while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line)
        {
            var dropMatch = DumpDefsRegexs.GetDropDatabaseRegex().Match(line);
            var createMatch = DumpDefsRegexs.GetCreateDatabaseRegex().Match(line);
            var useMatch = DumpDefsRegexs.GetUseDatabaseRegex().Match(line);
            // If a line matches several patterns, the name is taken from the drop match first,
            // then create, then use, but each flag is still set from its own match.
            var match = new[] { dropMatch, createMatch, useMatch }.FirstOrDefault(m => m.Success);
            if (match is not null)
            {
                // The first name found is kept and later lines only add flags. Doubled quotes from
                // a quoted identifier are undone, so a""b becomes a"b.
                result = result with
                {
                    DatabaseName = result.DatabaseName ?? match.Groups[DumpDefsRegexs.DatabaseNameRegexGroupName].Value.Replace("\"\"", "\""),
                    HasDropDatabase = result.HasDropDatabase || dropMatch.Success,
                    HasCreateDatabase = result.HasCreateDatabase || createMatch.Success,
                };
            }
            // Reading stops at the use-database line, so the rest of the dump is not scanned.
            if (useMatch.Success)
            {
                break;
            }
        }
        logger?.LogDebug("The dump file \"{path}\": {info}.", path, result);
        return result;
    }
}
