/*
 * Reads a mysqldump file's header in two passes. ReadEncodingAsync scans it as ASCII for the
 * character set named on a SET NAMES line and maps it to a .NET encoding. LoadAsync then rereads
 * the file in that encoding to collect the database name, whether DROP or CREATE DATABASE
 * statements occur, and the binary log file and position. Both passes stop at the first USE line,
 * or run to the end of a file that has none.
 */
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Source.MySql;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Dump;

/// <summary>
/// What a mysqldump file says about its database and binary log position, read from its lines up to <c>USE</c>.
/// </summary>
internal sealed record DumpFileInfo(string? DatabaseName, bool HasDropDatabase, bool HasCreateDatabase, string? SourceLogFile, long? SourceLogPosition)
{
    /// <summary>
    /// The encoding of the dump's <c>SET NAMES</c> line (UTF-8 without one).
    /// </summary>
    public static async Task<Encoding> ReadEncodingAsync(string path, ILogger? logger, CancellationToken cancellationToken)
    {
        // The encoding is not known yet, and ASCII is enough to read the character set name
        // itself.
        using var reader = new StreamReader(path, Encoding.ASCII);
        while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line && !DumpDefsRegexs.GetUseDatabaseRegex().IsMatch(line))
        {
            var match = DumpDefsRegexs.GetCodePageNameRegex().Match(line);
            if (match.Success)
            {
                var codePage = match.Groups[DumpDefsRegexs.CodePageNameRegexGroupName].Value;
                // The MySQL name is looked up case-insensitively. With no mapped name, or with
                // utf-8, the result is UTF-8 without a byte order mark. Other names rely on the
                // code page provider registered in MySqlObjectsHandler's static constructor.
                var encodingName = MySqlDefaults.EnumerateCharSets().FirstOrDefault(x => string.Equals(x.MySqlCharSet, codePage, StringComparison.OrdinalIgnoreCase)).DotNetCharSet;
                logger?.LogDebug("The dump file \"{path}\" is in the \"{codePage}\" character set.", path, codePage);
                return encodingName is null or "utf-8" ? new UTF8Encoding(false) : Encoding.GetEncoding(encodingName);
            }
        }
        return new UTF8Encoding(false);
    }

    /// <summary>
    /// Opens the file twice: once for the encoding, once for the contents.
    /// </summary>
    public static async Task<DumpFileInfo> LoadAsync(string path, ILogger? logger, CancellationToken cancellationToken) =>
        await LoadAsync(path, await ReadEncodingAsync(path, logger, cancellationToken).ConfigureAwait(false), logger, cancellationToken).ConfigureAwait(false);

    public static async Task<DumpFileInfo> LoadAsync(string path, Encoding encoding, ILogger? logger, CancellationToken cancellationToken)
    {
        var result = new DumpFileInfo(null, false, false, null, null);
        using var reader = new StreamReader(path, encoding);
        while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line)
        {
            var logMatch = DumpDefsRegexs.GetSourceLogFileRegex().Match(line);
            if (logMatch.Success)
            {
                // A later position line before USE replaces an earlier one. A position outside the
                // range of long makes long.Parse throw.
                result = result with
                {
                    SourceLogFile = logMatch.Groups[DumpDefsRegexs.BinaryLogFileRegexGroupName].Value,
                    SourceLogPosition = long.Parse(logMatch.Groups[DumpDefsRegexs.BinaryLogPositionRegexGroupName].Value, CultureInfo.InvariantCulture),
                };
            }

            var match = DumpDefsRegexs.EnumerateDatabaseRegexs().Select(regex => regex.Match(line)).FirstOrDefault(m => m.Success);
            if (match is not null)
            {
                // The first matched name wins and doubled backticks are undone, so a``b gives a`b.
                // The drop and create flags only ever go from false to true.
                result = result with
                {
                    DatabaseName = result.DatabaseName ?? match.Groups[DumpDefsRegexs.DatabaseNameRegexGroupName].Value.Replace("``", "`"),
                    HasDropDatabase = result.HasDropDatabase || DumpDefsRegexs.GetDropDatabaseRegex().IsMatch(line),
                    HasCreateDatabase = result.HasCreateDatabase || DumpDefsRegexs.GetCreateDatabaseRegex().IsMatch(line),
                };
            }

            // The USE line has already gone through both matches above before the loop stops here.
            if (DumpDefsRegexs.GetUseDatabaseRegex().IsMatch(line))
            {
                break;
            }
        }
        logger?.LogDebug("The dump file \"{path}\": {info}.", path, result);
        return result;
    }
}
