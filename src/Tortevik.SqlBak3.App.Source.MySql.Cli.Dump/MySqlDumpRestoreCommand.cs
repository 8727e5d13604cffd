using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Command;
using Tortevik.SqlBak3.App.Source.MySql.Helpers;
using Tortevik.TemporaryObjects;
using Tortevik.Utils;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.RegularExpressions;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Dump
{
    /// <summary>
    /// MySQL dump restore command executes restore to the specified database from the dump file by utilizing the MySQL command line utility.
    /// </summary>
    /// <param name="connection">MySQL connection.</param>
    /// <param name="logger">Logger.</param>
    internal class MySqlDumpRestoreCommand(MySqlConnection connection, ILogger? logger) : AbstractMySqlCommand(connection, logger)
    {
        /// <summary>
        /// Dump file path.
        /// </summary>
        public required string DumpFilePath { get; init; }

        /// <summary>
        /// MySQL database restore parameters.
        /// </summary>
        public required MySqlDatabaseRestoreParams RestoreParams { get; init; }

        /// <summary>
        /// Execute database restore from the dump file.
        /// </summary>
        public async Task ExecuteAsync(CancellationToken cancellationToken = default)
        {
            Logger?.LogInformation($"Restoring \"{{databaseName}}\" MySQL database from the dump file: \"{{filePath}}\".", RestoreParams.TargetObjectName, DumpFilePath);

            // Read the dump file base information.
            var dumpFileEncoding = await DumpFileInfo.ReadEncodingAsync(DumpFilePath, Logger, cancellationToken).ConfigureAwait(false);
            // The encoding is read once and reused for the header read and for the rewrite. This
            // way the name is matched and written in the dump's own character set.
            var dumpFileInfo = await DumpFileInfo.LoadAsync(DumpFilePath, dumpFileEncoding, Logger, cancellationToken).ConfigureAwait(false);
            
            // Do not overwrite restore parameters like codepage name if the dump file contains different values.
            RestoreParams.UpdateFrom(dumpFileInfo);

            // Verify only: the dump reads and names its database; the database is left as it is.
            if (RestoreParams.VerifyOnly)
            {
                // Verification only checks that a database name was found. Nothing is changed on
                // the server or in the file.
                _ = dumpFileInfo.DatabaseName ?? throw new Common.Exceptions.SourceUnexpectedException($"The file \"{DumpFilePath}\" is not a MySQL database dump.");
                return;
            }

            // Update database name in the dump file.
            if (dumpFileInfo.DatabaseName is not null && dumpFileInfo.DatabaseName != RestoreParams.TargetObjectName)
            {
                // Rewrites the dump in place. A dump that names no database is not rewritten. The
                // record then carries the target name so later steps see it.
                await UpdateDumpFileAsync(DumpFilePath, dumpFileEncoding, RestoreParams.TargetObjectName, cancellationToken).ConfigureAwait(false);
                dumpFileInfo = dumpFileInfo with { DatabaseName = RestoreParams.TargetObjectName };
            }

            // The server-side drop and create run only when the dump lacks its own statement for
            // them, so neither happens twice.
            if (!dumpFileInfo.HasDropDatabase)
            {
                // Drop the database.
                Logger?.LogInformation($"Drop database \"{{databaseName}}\".", RestoreParams.TargetObjectName);
                await MySqlDatabaseHelper.DropDatabaseAsync(Connection, RestoreParams.TargetObjectName, Logger, cancellationToken).ConfigureAwait(false);
            }

            if (!dumpFileInfo.HasCreateDatabase)
            {
                // Create the database.
                Logger?.LogInformation($"Create database \"{{databaseName}}\".", RestoreParams.TargetObjectName);
                await MySqlDatabaseHelper.CreateDatabaseAsync(Connection, RestoreParams.TargetObjectName, Logger, cancellationToken).ConfigureAwait(false);
            }

            // Execute the dump file.
            var fileCommand = new MySqlFileCommand(this, DumpFilePath, Logger);
            // The file command shares this command's connection and output handlers. Its
            // exceptions are not caught here, so a failure can leave the database already dropped
            // and recreated.
            await fileCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);

            Logger?.LogInformation($"MySQL database \"{{databaseName}}\" successfully restored from the dump file: \"{{filePath}}\".", RestoreParams.TargetObjectName, DumpFilePath);
        }

        /// <summary>
        /// Update dumped database name in the dump file to a target restore database name.
        /// </summary>
        /// <param name="filePath">Dump file path.</param>
        /// <param name="encoding">Dump file encoding</param>
        /// <param name="databaseName">Database name the dump file will be updated to.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private async Task UpdateDumpFileAsync(string filePath, Encoding encoding, string databaseName, CancellationToken cancellationToken)
        {
            // The temporary copy sits next to the dump with ".tmp" appended. It stays registered
            // with the temporary objects handler until it has been moved over the dump.
            Logger?.LogDebug($"Writting \"{{databaseName}}\" database name to the \"{{filePath}}\" dump file with \"{{encoding}}\".", databaseName, filePath, encoding);

            var tempFilePath = filePath + ".tmp";
            Connection.TemporaryObjectsHandler?.RegisterFile(tempFilePath);

            Logger?.LogTrace($"Using the temporary file: \"{{tempFilePath}}\".", tempFilePath);

            // Reader and writer leave their streams open, and the using blocks close them. A
            // buffer size of -1 selects the default.
            await using (var sourceFileStream = File.OpenRead(filePath))
            using (var sourceStreamReader = new StreamReader(sourceFileStream, encoding, true, -1, true))
            {
                await using (var targetFileStream = File.Create(tempFilePath))
                await using (var targetStreamWriter = new StreamWriter(targetFileStream, sourceStreamReader.CurrentEncoding, -1, true))
                    while (!sourceStreamReader.EndOfStream)
                    {
                        var line = await sourceStreamReader.ReadLineAsync(cancellationToken).ConfigureAwait(false);
                        // ReadLineAsync returns null only at the end of the stream. The
                        // EndOfStream check normally stops the loop first.
                        if (line is null)
                        {
                            Logger?.LogTrace("End of dump file.");
                            break;
                        }

                        // Apply regular expressions on a line by line basis to find the database name row.
                        var match = DumpDefsRegexs
                            .EnumerateDatabaseRegexs()
                            .Select(regex => regex.Match(line))
                            .FirstOrDefault(m => m.Success)
                            ;

                        if (match?.Groups.ContainsKey(DumpDefsRegexs.DatabaseNameRegexGroupName) ?? false)
                        {
                            // Only the name group is replaced, and the text before and after it
                            // stays. Example: in a 12-character line with the group at index 5 and
                            // length 3, characters 0–4 and 8–11 are kept around the escaped new
                            // name.
                            var firstPath = line[0..match.Groups[DumpDefsRegexs.DatabaseNameRegexGroupName].Index];
                            var secondPart = line[(match.Groups[DumpDefsRegexs.DatabaseNameRegexGroupName].Index + match.Groups[DumpDefsRegexs.DatabaseNameRegexGroupName].Length) ..];
                            var rLine = firstPath + MySqlHelper.EscapeObjectNameFile(databaseName) + secondPart;

                            Logger?.LogTrace($"The dump line \"{{line}}\" updated to: \"{{rLine}}\".", line, rLine);
                            line = rLine;
                        }
                        
                        // Lines are written with the writer's newline, whatever line endings the
                        // dump used.
                        await targetStreamWriter.WriteLineAsync(line.AsMemory(), cancellationToken).ConfigureAwait(false);
                    }
            }

            // The move overwrites the dump. The temporary path is unregistered only after the
            // move, since it no longer exists then.
            File.Move(tempFilePath, filePath, true);
            Connection.TemporaryObjectsHandler?.UnregisterFile(tempFilePath);

            Logger?.LogDebug($"The database name updated to \"{{databaseName}}\" in the dump file: \"{{filePath}}\".", databaseName, filePath);
        }
    }
}
