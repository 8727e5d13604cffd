/*
 * Runs the mysql client on a SQL file that is fed in through input redirection. The command line
 * is built from the connection's common CLI arguments and the escaped file path. The second
 * constructor reuses an owner command's connection and forwards its output and error callbacks
 * through AttachToCommand.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Connection;
using Tortevik.SqlBak3.App.Source.MySql.Helpers;
using Tortevik.SqlBak3.App.Utils.Shell;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Command;

internal class MySqlFileCommand : AbstractMySqlCommand, IMySqlCommand
{
    public MySqlFileCommand(MySqlConnection connection, string filePath, ILogger? logger)
        : base(connection, logger) =>
        FilePath = filePath;

    public MySqlFileCommand(IMySqlBaseCommand ownerCommand, string filePath, ILogger? logger)
        : this(ownerCommand.Connection, filePath, logger) =>
        AttachToCommand(ownerCommand);

    public string FilePath { get; }

    public async Task ExecuteAsync(CancellationToken cancellationToken = default)
    {
        var commandString = await GetMySqlCliCommandArgsAsync(cancellationToken).ConfigureAwait(false);

        // The process text is handled as UTF-8 without a byte order mark, the same as the shared
        // default in the base class.
        var commandInfo = new CommandInfo(commandString) { Encoding = GetDefaultEncoding() };
        var commandContext = this.CreateCommandContext(Logger);
        await CommandHandler.ExecuteCommandAsync(commandInfo, commandContext, cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task<string> GetMySqlCliCommandArgsAsync(CancellationToken cancellationToken)
    {
        var programFilePath = await MySqlProgramEnum.MySql
            .GetMySqlProgramFilePathAsync(Connection, Logger, cancellationToken)
            .ConfigureAwait(false);
        // The result has the form "<program path>" <common arguments> < "<escaped file path>",
        // with the parts joined by single spaces.
        return $$"""
                 "{{programFilePath}}" {{string.Join(" ", EnumerateProgramArguments())}}
                 """;
    }

    private IEnumerable<string> EnumerateProgramArguments()
    {
        foreach (string cliArg in Connection.EnumerateCommonCliArguments(MySqlProgramEnum.MySql, null))
            yield return cliArg;
        // The path is escaped for use as a mysql argument value before it goes between quotes. The
        // "<" redirection works only if the command string is run through a shell.
        string filePathArg = MySqlHelper.EscapeSourceFilePathArgumentValue(FilePath, MySqlProgramEnum.MySql);
        yield return $"< \"{filePathArg}\""; // from standard input mysql stops at the first error; "source" goes on
    }
}
