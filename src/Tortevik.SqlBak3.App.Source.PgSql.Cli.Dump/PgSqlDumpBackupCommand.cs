/*
 * Runs a PostgreSQL pg_dump backup of one database into a single file and returns a description of
 * that file. The public ExecuteAsync announces the backup to the context, which supplies the base
 * file name; it then builds the target path and registers it as a temporary object before any dump
 * runs. The private overload makes sure the folder exists and reads the pg_dump version once per
 * instance. It then builds a quoted command line whose arguments depend on that version and hands
 * it to the shared command handler.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Command;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;
using Tortevik.SqlBak3.App.Utils.Shell;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.TemporaryObjects;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Dump;
internal class PgSqlDumpBackupCommand(PgSqlConnection connection, ILogger logger)
    : AbstractPgSqlCommand(connection, logger), IPgSqlCommand<SourceObjectBackup>
{
    /// <summary>
    /// Sets both the file extension of the dump and the backup type recorded in the result.
    /// </summary>
    public const BackupTypeEnum BackupType = BackupTypeEnum.PgSQL_Dump;

    /// <summary>
    /// Stays null until the first run; later runs on the same instance reuse it and do not read the
    /// version again.
    /// </summary>
    private Version? _dumpAppVersion;

    public required DumpBackupParams BackupParams
    {
        get; init;
    }
    public required DumpBackupContext BackupContext
    {
        get; init;
    }

    public async Task<SourceObjectBackup> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        Logger?.LogInformation("Preparing for \"{host}:{port}\" PostgreSQL dump backup of \"{databaseName}\" database."
            + "\r\nSourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\"."
            , Connection.Settings.Host, Connection.Settings.Port, BackupParams.Database.Name, BackupContext.SourceId, BackupContext.JobId, BackupContext.JobRunId);

        BackupStartedNotificationArgs backupStartedArgs = new BackupStartedNotificationArgs(BackupContext.SourceId, BackupParams.Database.Name
            , BackupTypeEnum.PgSQL_Dump, DateTimeOffset.Now, null);
        // The base file name comes back from this notification, so the notification must happen
        // before any path is built.
        string baseFileName = await BackupContext.NotifyBackupStartedAsync(backupStartedArgs, cancellationToken).ConfigureAwait(false);
        string backupFileName = baseFileName + BackupType.GetPrimaryBackupFileExtension();
        string backupFolder = BackupParams.BackupFolder;
        string[] backupFilePaths = { Path.Combine(backupFolder, backupFileName) };
        // The path is registered before pg_dump writes anything, so a partly written file is
        // already tracked if the run fails.
        BackupContext.TemporaryObjectsHandler?.RegisterFiles(backupFilePaths);

        SourceObjectBackup backupResult = new(BackupParams.Database, BackupType, backupStartedArgs.BackupAt, backupFilePaths);
        Logger?.LogInformation("\"Starting \"{host}:{port}\" PostgreSQL dump backup of \"{databaseName}\" database at \"{backupAt}\".\""
            + "\r\nSourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\"."
            , Connection.Settings.Host, Connection.Settings.Port, backupResult.SourceObject.Name, backupResult.BackupAt, BackupContext.SourceId, BackupContext.JobId, BackupContext.JobRunId);

        // The private overload reads its target path from this result, so the result must be built
        // first.
        await ExecuteAsync(backupResult, cancellationToken).ConfigureAwait(false);


        Logger?.LogInformation("PostgreSQL dump backup of \"{databaseName}\" database completed."
            + "\r\nSourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\"."
            , backupResult.SourceObject.Name, BackupContext.SourceId, BackupContext.JobId, BackupContext.JobRunId);

        return backupResult;
    }

    private async Task ExecuteAsync(SourceObjectBackup backupResult, CancellationToken cancellationToken)
    {
        // Single throws unless there is exactly one path; the public overload always supplies one.
        string dumpFilePath = backupResult.BackupFiles.Single();

        string? dumpFileFolder = Path.GetDirectoryName(dumpFilePath);
        // A bare file name gives an empty folder, so no directory is created for it.
        if (!string.IsNullOrEmpty(dumpFileFolder) && !Directory.Exists(dumpFileFolder))
        {
            Directory.CreateDirectory(dumpFileFolder);
        }

        // The version is read only while the field is null; the discard just drops the value of
        // the assignment expression.
        _ = _dumpAppVersion ??= await ReadAppVersionAsync(PgSqlProgramEnum.PgDump, cancellationToken).ConfigureAwait(false);

        string cliCommand = await GetCliCommandAsync(dumpFilePath, _dumpAppVersion, cancellationToken).ConfigureAwait(false);
        CommandInfo commandInfo = CreateCommandInfo(cliCommand, BackupParams.Database.Name);
        await CommandHandler.ExecuteCommandAsync(commandInfo, PgSqlCommandExt.CreateCommandContext(this, Logger), cancellationToken).ConfigureAwait(false);
    }

    private async Task<string> GetCliCommandAsync(string resultFilePath, Version version, CancellationToken cancellationToken)
    {
        string programFilePath = await GetPgSqlProgramFilePathAsync(PgSqlProgramEnum.PgDump, cancellationToken).ConfigureAwait(false);
        // Arguments are joined with single spaces, so each one must carry its own quoting.
        string programArguments = string.Join(" ", EnumerateProgramArguments(resultFilePath, version));

        // Quoting the program path keeps a path with spaces as one token.
        return $"{'"'}{programFilePath}{'"'} {programArguments}";
    }

    private IEnumerable<string> EnumerateProgramArguments(string resultFilePath, Version version)
    {
        // Connection arguments come first, then the backup parameters, and the output file always
        // comes last.
        foreach (string cliArg in Connection.EnumerateCommonCliArguments(PgSqlProgramEnum.PgDump, version))
        {
            yield return cliArg;
        }

        foreach (string cliArg in BackupParams.EnumerateCliArguments(version))
        {
            yield return cliArg;
        }

        // The path is escaped for pg_dump and then wrapped in double quotes in the --file option.
        resultFilePath = Helpers.PgSqlHelper.EscapeConsoleFilePathArgumentValue(resultFilePath, PgSqlProgramEnum.PgDump);
        yield return $"{"--"}{"file"}={'"'}{resultFilePath}{'"'}";
    }
}
