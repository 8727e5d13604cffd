/*
 * Base for commands that run MySQL command-line programs against a MySqlConnection. It holds the
 * connection, an optional logger and two optional async callbacks for output and error text.
 * AttachToCommand lets a nested command pass its text on to an owner command's callbacks.
 * ReadAppVersionAsync finds a program's path, runs it with --version and parses the version from
 * the console output with a generated regex.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Connection;
using Tortevik.SqlBak3.App.Utils.Shell;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Command;

internal abstract partial class AbstractMySqlCommand : IMySqlBaseCommand
{
    /// <summary>
    /// Returns a new UTF-8 encoding without a byte order mark on each call.
    /// </summary>
    public static Encoding GetDefaultEncoding() =>
        new UTF8Encoding(false);


    protected AbstractMySqlCommand(MySqlConnection connection, ILogger? logger)
    {
        Connection = connection;
        this.Logger = logger;
    }

    public MySqlConnection Connection { get; }

    public Func<string, CancellationToken, Task>? OutputStringReceivedAsync { get; set; }
    public Func<string, CancellationToken, Task>? ErrorStringReceivedAsync { get; set; }

    protected ILogger? Logger { get; }

    /// <summary>
    /// Checks the owner's callbacks only now: if the owner has none at this point, this side stays
    /// null even if the owner sets one later. When the owner has one, the wrapper calls whatever
    /// delegate the owner holds at the time of each call.
    /// </summary>
    protected void AttachToCommand(IMySqlBaseCommand ownerCommand)
    {
        OutputStringReceivedAsync = ownerCommand.OutputStringReceivedAsync is null ? null
            : async (s, ct) => await ownerCommand.OutputStringReceivedAsync!(s, ct).ConfigureAwait(false);
        ErrorStringReceivedAsync = ownerCommand.ErrorStringReceivedAsync is null ? null
            : async (s, ct) => await ownerCommand.ErrorStringReceivedAsync!(s, ct).ConfigureAwait(false);
    }

    protected Task<string> GetMySqlProgramFilePathAsync(MySqlProgramEnum mySqlProgram, CancellationToken cancellationToken) =>
        mySqlProgram.GetMySqlProgramFilePathAsync(Connection, Logger, cancellationToken);

    protected async Task<Version> ReadAppVersionAsync(MySqlProgramEnum mySqlProgram, CancellationToken cancellationToken)
    {
        Logger?.LogTrace("Loading {appName} version from console output.", mySqlProgram);

        var mySqlProgramFilePath = await GetMySqlProgramFilePathAsync(mySqlProgram, cancellationToken)
            .ConfigureAwait(false);

        // Get the version.
        var commandInfo = new CommandInfo($$"""
                                            "{{mySqlProgramFilePath}}" --version
                                            """);
        var commandContext = new CommandContext(Logger);
        string versionStr;
        try
        {
            versionStr = await CommandHandler.LoadConsoleOutputAsStringAsync(commandInfo, commandContext, cancellationToken)
                .ConfigureAwait(false);
        }
        catch
        {
            // Logs which program failed and rethrows, so the caller gets the original exception.
            Logger?.LogError("Failed to read {appName} version.", mySqlProgram);
            throw;
        }

        Logger?.LogTrace("Loading {appName} version from the string: \"{versionStr}\".", mySqlProgram, versionStr);
        var versionRegex = GetMySqlProgramVersionRegex();
        var match = versionRegex.Match(versionStr);

        if (!match.Success)
            throw new InvalidOperationException($"Can't read {mySqlProgram} version from the console output: {versionStr}");

        // For output "mysql  Ver 8.0.36 for Linux", the plain "Ver" alternative matches and the
        // group is "8.0.36". Version then parses two or three numeric parts.
        var result = new Version(match.Groups["version"].Value);
        Logger?.LogTrace("Loaded {appName} version: {version}.", mySqlProgram, result);
        return result;
    }

    /// <summary>
    /// The "Ver ... Distrib" alternative comes first so that "Ver 14.14 Distrib 5.7.44" yields
    /// 5.7.44, not the client's own 14.14. The "from" alternative covers output of the form "...
    /// from 11.4.2".
    /// </summary>
    [GeneratedRegex(@"\s+(Ver\s+\S+\s+Distrib|Ver|from)\s+(?'version'\d+(?:\.\d+){1,2})", RegexOptions.IgnoreCase)]
    private static partial Regex GetMySqlProgramVersionRegex();
}
