/*
 * Base for commands that run PostgreSQL command-line programs against one PgSqlConnection.
 * Subclasses resolve a program's path through the connection and can read its version by running
 * it with --version. They can also build a CommandInfo whose environment carries the password,
 * client encoding and database name from the connection settings. Output and error callbacks can
 * be copied from an owning command so that a nested command reports through its owner.
 */
using System.Text.RegularExpressions;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;
using Tortevik.SqlBak3.App.Source.PgSql.Ext;
using Tortevik.SqlBak3.App.Utils.Shell;
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Command;

internal abstract partial class AbstractPgSqlCommand : IPgSqlBaseCommand
{
    protected AbstractPgSqlCommand(PgSqlConnection connection, ILogger? logger)
    {
        Connection = connection;
        Logger = logger;
    }

    public PgSqlConnection Connection { get; }
    protected ILogger? Logger { get; }
    public Func<string, CancellationToken, Task>? OutputStringReceivedAsync { get; set; }
    public Func<string, CancellationToken, Task>? ErrorStringReceivedAsync { get; set; }

    protected void AttachToCommand(IPgSqlBaseCommand ownerCommand)
    {
        // Each wrapper reads the owner's delegate again when it is called, so it follows later
        // changes on the owner. If the owner's delegate is null when this runs, this side stays
        // null.
        OutputStringReceivedAsync = ownerCommand.OutputStringReceivedAsync is null ? null : async (s, ct) => await ownerCommand.OutputStringReceivedAsync.Invoke(s, ct).ConfigureAwait(false);
        ErrorStringReceivedAsync = ownerCommand.ErrorStringReceivedAsync is null ? null : async (s, ct) => await ownerCommand.ErrorStringReceivedAsync.Invoke(s, ct).ConfigureAwait(false);
    }

    #region Load PostgreSQL version

    protected Task<string> GetPgSqlProgramFilePathAsync(PgSqlProgramEnum pgSqlProgram, CancellationToken cancellationToken = default)
        => pgSqlProgram.GetPgSqlProgramFilePath(Connection, Logger, cancellationToken);

    protected async Task<Version> ReadAppVersionAsync(PgSqlProgramEnum pgSqlProgram, CancellationToken cancellationToken)
    {
        Logger?.LogTrace("Loading {appName} version from console output.", pgSqlProgram);
        var pgSqlProgramFilePath = await GetPgSqlProgramFilePathAsync(pgSqlProgram, cancellationToken).ConfigureAwait(false);
        var commandInfo = new CommandInfo($"""
                                           "{pgSqlProgramFilePath}" --version
                                           """);
        var commandContext = new CommandContext(Logger);
        string versionStr;
        try
        {
            // Any failure from running the program is logged and then rethrown unchanged.
            versionStr = await CommandHandler.LoadConsoleOutputAsStringAsync(commandInfo, commandContext, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            Logger?.LogError("Failed to read {appName} version.", pgSqlProgram);
            throw;
        }

        Logger?.LogTrace("Loading {appName} version from the string: \"{versionStr}\".", pgSqlProgram, versionStr);
        
        var versionRegex = GetPostgreSqlProgramVersion();
        var match = versionRegex.Match(versionStr);
        // Example: "pg_dump (PostgreSQL) 15.4" yields 15.4. Output with only a major number, such
        // as "(PostgreSQL) 16", does not match because the pattern needs two or three dotted
        // parts.
        if (!match.Success) throw new InvalidOperationException($"Can't read {pgSqlProgram} version from the console output: {versionStr}");

        var version = new Version(match.Groups["version"].Value);
        Logger?.LogTrace("Loaded {appName} version: {version}.", pgSqlProgram, version);

        return version;
    }

    /// <summary>
    /// Case-insensitive. It captures the number that follows "(PostgreSQL)" and whitespace, limited
    /// to major.minor or major.minor.patch so that Version can parse it.
    /// </summary>
    [GeneratedRegex(@"\(PostgreSQL\)\s+(?'version'\d+(?:\.\d+){1,2})", RegexOptions.IgnoreCase)]
    private static partial Regex GetPostgreSqlProgramVersion();
#endregion

    #region Shell command

    /// <summary>
    /// databaseName overrides the connected database from the settings; when both are null,
    /// PGDATABASE is left unset.
    /// </summary>
    protected CommandInfo CreateCommandInfo(string cliCommand, string? databaseName)
    {
        var encoding = Connection.Settings.GetEncoding();
        // The password goes to the program through PGPASSWORD rather than through a command-line
        // argument.
        var commandInfo = new CommandInfo(cliCommand)
        {
            Encoding = encoding,
            EnvironmentVariables = new Dictionary<string, string>
            {
                ["PGPASSWORD"] = Connection.Settings.UserPassword
            }
        };

        if (Connection.Settings.Encoding is not null)
        {
            commandInfo.EnvironmentVariables["PGCLIENTENCODING"] = Connection.Settings.Encoding;
        }

        var database = databaseName ?? Connection.Settings.ConnectedDatabase;
        if (database is not null)
        {
            var databaseBytes = System.Text.Encoding.UTF8.GetBytes(database); // Object names is encoded in UTF-8. There are no options to change the encoding of object names.
            // The UTF-8 bytes of the name are reinterpreted as text in the process encoding, so
            // under a single-byte encoding a non-ASCII character becomes one character per byte.
            commandInfo.EnvironmentVariables["PGDATABASE"] = encoding.GetString(databaseBytes);
        }

        return commandInfo;
    }
#endregion
}
