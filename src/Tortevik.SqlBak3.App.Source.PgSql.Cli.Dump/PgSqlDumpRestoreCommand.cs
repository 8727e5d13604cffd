using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Command;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;
using Tortevik.SqlBak3.App.Source.PgSql.Helpers;
using Tortevik.SqlBak3.App.Utils.Shell;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.TemporaryObjects;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Dump;
/// <summary>
/// Restores one plain dump file into TargetObjectName. The database name inside the file is
/// rewritten first when it differs.
/// </summary>
internal class PgSqlDumpRestoreCommand(PgSqlConnection connection, ILogger logger)
    : AbstractPgSqlCommand(connection, logger), IPgSqlCommand
{
    public required string DumpFilePath
    {
        get; init;
    }
    public required PgSqlDatabaseRestoreParams RestoreParams
    {
        get; init;
    }

    public async Task ExecuteAsync(CancellationToken cancellationToken = default)
    {
        Logger?.LogInformation("Restoring \"{databaseName}\" PostgreSQL database from the dump file: \"{filePath}\".", RestoreParams.TargetObjectName, DumpFilePath);

        // Read dump file
        Encoding encoding = await DumpFileInfo.ReadEncodingAsync(DumpFilePath, Logger, cancellationToken).ConfigureAwait(false);
        // The header is read a second time, now with the encoding found by the first pass, so
        // non-ASCII names decode correctly.
        DumpFileInfo dumpFileInfo = await DumpFileInfo.LoadAsync(DumpFilePath, encoding, Logger, cancellationToken).ConfigureAwait(false);

        // Verify only: the dump reads and names its database; the database is left as it is
        if (RestoreParams.VerifyOnly)
        {
            // A file whose header names no database fails verification. Nothing is dropped or
            // created.
            _ = dumpFileInfo.DatabaseName ?? throw new Common.Exceptions.SourceUnexpectedException($"The file \"{DumpFilePath}\" is not a PostgreSQL database dump.");
            Logger?.LogInformation("The dump file \"{filePath}\" of \"{databaseName}\" database verified.", DumpFilePath, dumpFileInfo.DatabaseName);
            return;
        }

        // Update database name in the dump file, if needed
        if (dumpFileInfo.DatabaseName is not null && dumpFileInfo.DatabaseName != RestoreParams.TargetObjectName)
        {
            // The file is rewritten in place. The record is updated so the steps below see the
            // target name. With no name found, the file is left as it is.
            await UpdateDumpFileAsync(DumpFilePath, encoding, RestoreParams.TargetObjectName, cancellationToken).ConfigureAwait(false);
            dumpFileInfo = dumpFileInfo with { DatabaseName = RestoreParams.TargetObjectName };
        }

        // Drop database, if needed
        if (!dumpFileInfo.HasDropDatabase)
        {
            Logger?.LogInformation("Drop database \"{databaseName}\".", RestoreParams.TargetObjectName);
            await PgSqlDatabaseHelper.DropDatabaseAsync(Connection, RestoreParams.TargetObjectName, Logger, cancellationToken).ConfigureAwait(false);
        }

        // Create database, if needed
        if (!dumpFileInfo.HasCreateDatabase)
        {
            Logger?.LogInformation("Create database \"{databaseName}\".", RestoreParams.TargetObjectName);
            await PgSqlDatabaseHelper.CreateDatabaseAsync(Connection, RestoreParams.TargetObjectName, Logger, cancellationToken).ConfigureAwait(false);
        }

        // Restore data
        PgSqlFileCommand restoreFileCommand = new(this, DumpFilePath, Logger);
        // The whole file is run. After any rewrite, its \connect and database statements name the
        // target.
        await restoreFileCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);

        // Completed
        Logger?.LogInformation("PostgreSQL database \"{databaseName}\" successfully restored from the dump file: \"{filePath}\"."
            , RestoreParams.TargetObjectName, DumpFilePath);
    }

    /// <summary>
    /// Writes a renamed copy to filePath + ".tmp", then moves it over the original. Lines inside
    /// COPY data blocks are copied unchanged.
    /// </summary>
    private async Task UpdateDumpFileAsync(string filePath, Encoding encoding, string databaseName, CancellationToken cancellationToken)
    {
        Logger?.LogDebug("Writting \"{databaseName}\" database name to the \"{filePath}\" dump file with \"{encoding}\".", databaseName, filePath, encoding);

        // Read and update database name in the dump file
        string tempFilePath = filePath + ".tmp";

        // The temp file is registered before it exists. It is unregistered only after the move
        // succeeds.
        Connection.TemporaryObjectsHandler?.RegisterFile(tempFilePath);
        Logger?.LogTrace("Using the temporary file: \"{tempFilePath}\".", tempFilePath);

        // A byte order mark overrides the given encoding, and the writer takes CurrentEncoding, so
        // the copy keeps the source's encoding. A buffer size of -1 selects the default.
        await using (FileStream sourceFileStream = File.OpenRead(filePath))
        using (StreamReader sourceStreamReader = new(sourceFileStream, encoding, true, -1, true))
        {
            await using FileStream targetFileStream = File.Create(tempFilePath);
            await using StreamWriter targetStreamWriter = new(targetFileStream, sourceStreamReader.CurrentEncoding, -1, true);
            bool isCopyData = false;
            while (!sourceStreamReader.EndOfStream)
            {
                string? line = await sourceStreamReader.ReadLineAsync(cancellationToken).ConfigureAwait(false);
                if (line is null)
                {
                    Logger?.LogTrace("End of dump file.");
                    break;
                }

                // The rows of a "COPY ... FROM stdin;" block, up to "\.", are data: no database name is updated there
                Match? match = isCopyData ? null : DumpDefsRegexs.EnumerateDatabaseRegexs()
                    .Select(regex => regex.Match(line))
                    .FirstOrDefault(m => m.Success)
                ;
                // The state is computed after the match, so the COPY line itself is still checked
                // and the "\." line is not. The next line is checked again.
                isCopyData = isCopyData ? line != @"\." : DumpDefsRegexs.GetCopyFromStdinRegex().IsMatch(line);

                if (match?.Groups.ContainsKey("dbname") ?? false)
                {
                    // Only the dbname capture is replaced. ALTER DATABASE "old" OWNER TO u; has
                    // the capture at index 16 and becomes ALTER DATABASE "new" OWNER TO u;.
                    string firstPath = line[0..match.Groups["dbname"].Index];
                    string secondPart = line[(match.Groups["dbname"].Index + match.Groups["dbname"].Length)..^0];
                    // Backslash lines such as \connect get the name escaped: a'b becomes a\'b.
                    // Other lines take the name unchanged.
                    string rLine = line.StartsWith('\\')
                        ? firstPath + PgSqlHelper.EscapeObjectNameFile(databaseName) + secondPart
                        : firstPath + databaseName + secondPart
                    ;
                    Logger?.LogTrace("The dump line \"{line}\" updated to: \"{rLine}\".", line, rLine);
                    line = rLine;
                }

                await targetStreamWriter.WriteLineAsync(line.AsMemory(), cancellationToken).ConfigureAwait(false);
            }
        }

        // Passing true replaces the existing dump file.
        File.Move(tempFilePath, filePath, true);
        Connection.TemporaryObjectsHandler?.UnregisterFile(tempFilePath);

        Logger?.LogDebug("The database name updated to \"{databaseName}\" in the dump file: \"{filePath}\".", databaseName, filePath);
    }
}
