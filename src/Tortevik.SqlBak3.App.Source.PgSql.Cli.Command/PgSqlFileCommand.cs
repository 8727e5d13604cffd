/*
 * Runs a SQL file through psql for an owner command whose connection it shares. The command line
 * is built from the connection's common arguments plus the escaped and quoted file path. Output
 * reaches only the callbacks of the command context built from this command.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;
using Tortevik.SqlBak3.App.Source.PgSql.Helpers;
using Tortevik.SqlBak3.App.Utils.Shell;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Command;

/// <summary>
/// Runs an SQL file (a dump) with psql, stopping at the first error.
/// </summary>
internal class PgSqlFileCommand : AbstractPgSqlCommand, IPgSqlCommand
{
    public PgSqlFileCommand(IPgSqlBaseCommand ownerCommand, string filePath, ILogger? logger) : base(ownerCommand.Connection, logger)
    {
        FilePath = filePath;
        AttachToCommand(ownerCommand);
    }

    public string FilePath { get; }

    public async Task ExecuteAsync(CancellationToken cancellationToken = default)
    {
        var programFilePath = await GetPgSqlProgramFilePathAsync(PgSqlProgramEnum.PgSql, cancellationToken).ConfigureAwait(false);
        var programArguments = string.Join(" ", Connection.EnumerateCommonCliArguments(PgSqlProgramEnum.PgSql));
        var filePath = PgSqlHelper.EscapeConsoleFilePathArgumentValue(FilePath, PgSqlProgramEnum.PgDump);
        // ON_ERROR_STOP=1 makes psql stop at the first failing statement instead of running the
        // rest of the file.
        var commandInfo = CreateCommandInfo($"\"{programFilePath}\" {programArguments} --set=ON_ERROR_STOP=1 --file=\"{filePath}\"", null);
        await CommandHandler.ExecuteCommandAsync(commandInfo, this.CreateCommandContext(Logger), cancellationToken).ConfigureAwait(false);
    }
}
