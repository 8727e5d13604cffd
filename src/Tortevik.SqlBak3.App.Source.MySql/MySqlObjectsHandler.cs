/*
 * Serves MySQL and MariaDB as a backup source. Each backup, restore, script run, database lookup
 * or listing opens its own MySqlConnection from a settings copy and disposes it when done. A
 * backup resolves the folder and the database, writes a processing log record, dispatches on the
 * backup type to the mysqldump or binary log backup command, then rewrites the record as
 * completed. A restore applies the backups oldest first on one connection and hands the dump's
 * binary log position to the first binary log backup. The server version is read once for the
 * source description and kept in a field.
 */
namespace Tortevik.SqlBak3.App.Source.MySql;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.MySql.Cli;
using Tortevik.SqlBak3.App.Source.MySql.Cli.BinaryLog;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Command;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Dump;
using Tortevik.SqlBak3.App.Source.MySql.Data;
using Tortevik.SqlBak3.App.Source.MySql.Helpers;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MySql;

/// <summary>
/// The MySQL and MariaDB source: backs up with mysqldump (full) and the binary log (incremental), restores with mysql and
/// mysqlbinlog, and runs scripts with mysql.
/// </summary>
public sealed class MySqlObjectsHandler : AbstractSourceObjectsHandler
{
  // mysqlbinlog reads a binary log file from its first event, after the file's 4-byte header.
  private const ulong BinaryLogStartPosition = 4;

  /// <summary>
  /// A copy that keeps only the credentials matching the chosen authentication method; every
  /// connection is built from it.
  /// </summary>
  private readonly IMySqlSettings _mySqlSettings;
  /// <summary>
  /// Filled by the first DoGetSourceInfoAsync call and never cleared, so later calls reuse that
  /// version without a connection.
  /// </summary>
  private MySqlVersionRecord? _mySqlVersionRecord;

  static MySqlObjectsHandler()
  {
    // Makes the code page encodings available to Encoding.GetEncoding, which DumpFileInfo uses for
    // dump character sets other than UTF-8.
    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
  }

  /// <summary>
  /// GetService returns null for services that are not registered, so the string protector and the
  /// logger may be null.
  /// </summary>
  public MySqlObjectsHandler(IServiceProvider serviceProvider, IMySqlSettings settings, string workingFolder)
    : base(serviceProvider.GetService<Tortevik.Utils.Security.IStringProtector>(), serviceProvider.GetService<ILogger<MySqlObjectsHandler>>())
  {
    ServiceProvider = serviceProvider;
    WorkingFolder = workingFolder;

    _mySqlSettings = new MySqlSourceSettings(settings);
  }

  internal IServiceProvider ServiceProvider { get; }

  internal string WorkingFolder { get; }

  /// <summary>
  /// Looked up on each access; null when the provider has no such service.
  /// </summary>
  internal Tortevik.TemporaryObjects.ITemporaryObjectsHandler TemporaryObjectsHandler => ServiceProvider.GetService<Tortevik.TemporaryObjects.ITemporaryObjectsHandler>();

  internal Tortevik.Ssh.Common.ISshTunnelManager SshTunnelManager => ServiceProvider.GetService<Tortevik.Ssh.Common.ISshTunnelManager>();

  protected override Task<SourceObjectBackup> DoBackupObjectAsync(SourceObjectBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken)
  {
    // Only MySqlDatabaseBackupParams carry the mysqldump options; any other type is a programming
    // error.
    var mySqlDbBakParams = backupParams as MySqlDatabaseBackupParams ?? throw new Tortevik.Common.DevException($"Expected \"{typeof(MySqlDatabaseBackupParams)}\".");

    return BackupDatabaseAsync(mySqlDbBakParams, context, cancellationToken);
  }

  private async Task<SourceObjectBackup> BackupDatabaseAsync(MySqlDatabaseBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken)
  {
    Logger?.LogInformation("Backup \"{databaseName}\" MySQL database with \"{backupType}\" backup type.\r\nSourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
      backupParams.SourceObject.Name, backupParams.BackupType, context.SourceId, context.JobId, context.JobRunId);

    EnsureBackupTypeIsValid(backupParams.BackupType);

    var jobRunLogger = context.JobRunLogger;

    var backupFolder = await ResolvePathAsync(context.PathResolver, backupParams.BackupFolder, cancellationToken).ConfigureAwait(false);

    // Disposed when the method ends, after the backup command has finished with it.
    await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

    // A plain SourceObject is looked up by name on a second connection; a missing database throws
    // SourceObjectNotFoundException.
    var database = backupParams.SourceObject as MySqlDatabase ?? await GetDatabaseAsync(backupParams.SourceObject.Name, cancellationToken).ConfigureAwait(false);

    // The record is written in the processing phase here and rewritten as completed below; if the
    // backup throws, the completed version is never written.
    var backupDatabaseJobLogRecord = jobRunLogger == null ? null : await jobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ObjectBackupI4",
      ("obj-name", database.Name),
      ("bak-type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(backupParams.BackupType)),
      ("obj-kind", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(SourceObjectKindEnum.Database)),
      ("bak-phase", "R_BackupPhaseProcessingDots"),
      cancellationToken);

    SourceObjectBackup result;
    switch(backupParams.BackupType)
    {
      case BackupTypeEnum.MySql_Dump:
        {
          // The binary log position is written (and read) for the scheduled full backups only, and only a server that keeps a binary log has one.
          var binaryLogInfo = await BinaryLogInfo.LoadAsync(connection, Logger, cancellationToken).ConfigureAwait(false);
          var dumpBackupParams = new DumpBackupParams(backupParams) { Database = database, BackupFolder = backupFolder };
          // Queries the server version again to tell MySQL from MariaDB for the dump command.
          var dumpBackupContext = new DumpBackupContext(context, await GetMySqlDbmsAsync(connection, cancellationToken).ConfigureAwait(false))
          {
            ScheduledBackupKinds = binaryLogInfo.IsEnabled ? context.ScheduledBackupKinds : null,
          };
          var backupCommand = new MySqlDumpBackupCommand(connection, Logger) { BackupParams = dumpBackupParams, BackupContext = dumpBackupContext };

          result = await backupCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);
          break;
        }

      case BackupTypeEnum.MySQL_BinaryLog:
        {
          // The binary log context takes its fields one by one from the shared context;
          // GetRequiredService throws if no IBackupStatistics is registered.
          var backupCommand = new MySqlBinaryLogBackupCommand(connection, Logger)
          {
            BackupParams = new BinaryLogBackupParams { Database = database, BackupFolder = backupFolder },
            Context = new BinaryLogBackupContext
            {
              JobId = context.JobId,
              JobRunId = context.JobRunId,
              SourceId = context.SourceId,
              JobRunTraceInfo = context.JobRunTraceInfo,
              NotifyBackupStartedAsync = context.NotifyBackupStartedAsync,
              BackupStatistics = ServiceProvider.GetRequiredService<IBackupStatistics>(),
              TemporaryObjectsHandler = context.TemporaryObjectsHandler,
            },
          };

          result = await backupCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);
          break;
        }

      default:
        // Only a MySQL backup type without a case above gets here, since EnsureBackupTypeIsValid
        // has already rejected other sources.
        throw new Tortevik.Common.DevException($"Backup type \"{backupParams.BackupType}\" is not implemented for \"{nameof(MySqlDatabase)}\".");
    }

    if(backupDatabaseJobLogRecord != null)
    {
      backupDatabaseJobLogRecord.Parameters["bak-phase"] = "R_BackupPhaseCompletedDot";
      await jobRunLogger!.WriteAsync(backupDatabaseJobLogRecord, cancellationToken).ConfigureAwait(false);
    }

    return result;
  }

  private async Task<MySqlConnection> OpenConnectionAsync(CancellationToken cancellationToken)
  {
    var connection = new MySqlConnection(_mySqlSettings, WorkingFolder, TemporaryObjectsHandler, SshTunnelManager, Logger);

    // If opening fails, the connection is disposed here because the caller never receives it, and
    // the original exception is rethrown with its stack.
    try
    {
      await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
    }
    catch
    {
      await connection.DisposeAsync().ConfigureAwait(false);

      throw;
    }

    return connection;
  }

  private static void EnsureBackupTypeIsValid(BackupTypeEnum backupType)
  {
    if(backupType.GetSourceType() != SourceTypeEnum.MySql)
    {
      throw new Tortevik.Common.DevException($"Backup type {backupType} not valid for source {SourceTypeEnum.MySql}.");
    }
  }

  private static async Task<MySqlDbmsEnum> GetMySqlDbmsAsync(MySqlConnection connection, CancellationToken cancellationToken)
  {
    var record = await connection.GetMySqlVersionAsync(cancellationToken).ConfigureAwait(false);

    // A case-insensitive substring test on @@version: "10.11.6-MariaDB-log" gives MariaDb, while
    // "8.0.36" or a null version gives MySql.
    return record.Version?.Contains("MariaDB", StringComparison.OrdinalIgnoreCase) == true ? MySqlDbmsEnum.MariaDb : MySqlDbmsEnum.MySql;
  }

  /// <summary>
  /// Paths are used as given; this source does no resolution.
  /// </summary>
  protected override Task<string> DoResolvePathAsync(SqlBak3.App.Common.IPathResolver pathResolver, string path, CancellationToken cancellationToken)
  {
    return Task.FromResult(path);
  }

  protected override async Task<string> DoGetSourceInfoAsync(CancellationToken cancellationToken)
  {
    // Only the first call opens a connection, and that connection is disposed at the end of this
    // block.
    if(_mySqlVersionRecord == null)
    {
      await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
      _mySqlVersionRecord = await connection.GetMySqlVersionAsync(cancellationToken).ConfigureAwait(false);
    }

    var isMariaDb = _mySqlVersionRecord.Version?.Contains("MariaDB", StringComparison.OrdinalIgnoreCase) == true;
    // Keeps the part before the first dash: "10.11.6-MariaDB-log" becomes "MariaDB 10.11.6",
    // "8.0.36" becomes "MySQL 8.0.36", and a null version gives "MySQL ".
    return $"{(isMariaDb ? "MariaDB" : "MySQL")} {_mySqlVersionRecord.Version?.Split('-')[0]}";
  }

  public override Task<SourceObjectTypeEnum> GetObjectTypeAsync(string name, CancellationToken cancellationToken = default)
  {
    // Decided from the system database names alone, with no server query, so it also answers for
    // names that don't exist.
    return Task.FromResult(MySqlHelper.GetObjectTypeByName(name));
  }

  protected override async Task<SourceObject> DoGetObjectAsync(string name, CancellationToken cancellationToken)
  {
    return await GetDatabaseAsync(name, cancellationToken).ConfigureAwait(false);
  }

  private async Task<MySqlDatabase> GetDatabaseAsync(string name, CancellationToken cancellationToken)
  {
    // The name goes into a single-quoted SQL string inside a double-quoted shell argument. o'b
    // becomes o\'b, and off Windows the backslash is escaped again to o\\'b for the shell.
    var commandText = MySqlDatabaseRecord.GetSelectItemCommandText(MySqlHelper.EscapeConsoleArgumentValue(name, MySqlProgramEnum.MySql, isSingleQuote: true));

    await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

    // With no row the database does not exist. The returned name is the server's SCHEMA_NAME
    // rather than the name that was asked for.
    var dbRecord = await new MySqlCommand(connection, commandText, Logger).SelectAsync<MySqlDatabaseRecord>().FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false)
      ?? throw new SourceObjectNotFoundException(name, SourceObjectKindEnum.Database);

    return new MySqlDatabase(dbRecord.Name);
  }

  protected override IAsyncEnumerable<SourceObject> DoGetObjectsAsync()
  {
    // No token is passed here; the EnumeratorCancellation attribute lets a consumer's
    // WithCancellation token reach the iterator.
    return GetDatabasesAsync();
  }

  private async IAsyncEnumerable<MySqlDatabase> GetDatabasesAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
  {
    // The connection stays open while the caller enumerates and is disposed when enumeration ends
    // or the enumerator is disposed.
    await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

    var command = new MySqlCommand(connection, "SELECT SCHEMA_NAME AS Name FROM information_schema.SCHEMATA;", Logger);

    await foreach(var record in command.SelectAsync<MySqlDatabaseRecord>().WithCancellation(cancellationToken).ConfigureAwait(false))
    {
      // Every schema is returned, including information_schema and performance_schema, which
      // MySqlDatabase marks as not visible.
      yield return new MySqlDatabase(record.Name);
    }
  }

  protected override Task DoRestoreObjectAsync(SourceObjectRestoreParams restoreParams, ObjectRestoreContext context, CancellationToken cancellationToken)
  {
    // Any other parameter type is a programming error.
    var mySqlDbRestoreParams = restoreParams as MySqlDatabaseRestoreParams ?? throw new Tortevik.Common.DevException($"Expected \"{typeof(MySqlDatabaseRestoreParams)}\".");

    return RestoreDatabaseAsync(mySqlDbRestoreParams, context, cancellationToken);
  }

  private async Task RestoreDatabaseAsync(MySqlDatabaseRestoreParams restoreParams, ObjectRestoreContext context, CancellationToken cancellationToken)
  {
    var jobRunLogger = context.JobRunLogger;

    // One connection serves every backup in the chain.
    await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

    // The first binary log backup after the full one starts at the full one's position; the later ones go on from there.
    ulong? binaryLogStartPosition = null;

    // Oldest first, so a dump comes before the binary log backups that continue from it. A binary
    // log backup reached while no position is known fails below.
    foreach(var backup in restoreParams.Backups.OrderBy(x => x.BackupAt))
    {
      EnsureBackupTypeIsValid(backup.BackupType);

      var restoreDatabaseJobLogRecord = jobRunLogger == null ? null : await jobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "DB_RestoreProgressI4",
        ("obj-name", restoreParams.TargetObjectName),
        ("bak-type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(backup.BackupType)),
        ("bak-time", JobRunLoggerUtils.ToParameterValue(backup.BackupAt)),
        ("rst-phase", "R_RestorePhaseRestoringDots"),
        cancellationToken);

      // The command is built before tracing starts, so a missing start position throws here.
      // Example: if SourceLogPosition is 1547 after the dump (UpdateFrom keeps the first non-null
      // value), the first binary log backup starts at 1547 and the later ones at 4.
      Func<CancellationToken, Task> restoreAsync = backup.BackupType switch
      {
        BackupTypeEnum.MySql_Dump => new MySqlDumpRestoreCommand(connection, Logger) { DumpFilePath = backup.BackupFiles.Single(), RestoreParams = restoreParams }.ExecuteAsync,
        BackupTypeEnum.MySQL_BinaryLog => new MySqlBinaryLogRestoreCommand(connection, Logger)
        {
          SourceDatabaseName = restoreParams.SourceObjectName,
          TargetDatabaseName = restoreParams.TargetObjectName,
          BinaryLogsFilePaths = backup.BackupFiles,
          StartPosition = binaryLogStartPosition ??= (ulong?)restoreParams.SourceLogPosition
            ?? throw new SourceUnexpectedException($"No full backup with a binary log position comes before the binary log backup of \"{restoreParams.SourceObjectName}\" database."),
          TemporaryObjectsHandler = context.TemporaryObjectsHandler,
          MySqlDbms = await GetMySqlDbmsAsync(connection, cancellationToken).ConfigureAwait(false),
        }.ExecuteAsync,
        _ => throw new Tortevik.Common.DevException($"Backup type \"{backup.BackupType}\" is not implemented for \"{nameof(MySqlDatabase)}\"."),
      };

      // Only tagged backups are traced, and only when a tracer is present.
      var restorePointTraceInfo = context.JobRunTracer == null || backup.Tag == null ? null : await context.JobRunTracer.TraceRestorePointStartedAsync(backup.Tag, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
      var isRestored = false;
      try
      {
        // Verify only: the dump restore command reads the dump and leaves the database as it is; the binary logs are not applied.
        if(!restoreParams.VerifyOnly || backup.BackupType == BackupTypeEnum.MySql_Dump)
        {
          await restoreAsync(cancellationToken).ConfigureAwait(false);
        }
        // In verify-only mode a skipped binary log backup still counts as restored.
        isRestored = true;
      }
      finally
      {
        // Runs on failure or cancellation too, reporting isRestored as false;
        // CancellationToken.None lets the finish record be written after the job's token is
        // cancelled.
        if(restorePointTraceInfo != null) await context.JobRunTracer!.TraceRestorePointFinishedAsync(restorePointTraceInfo, DateTime.UtcNow, isRestored, CancellationToken.None).ConfigureAwait(false);
      }

      if(backup.BackupType == BackupTypeEnum.MySQL_BinaryLog)
      {
        // Every later binary log backup starts at the first event of its files.
        binaryLogStartPosition = BinaryLogStartPosition;
      }

      // As in backup, the completed record is only written when this backup's restore succeeded.
      if(restoreDatabaseJobLogRecord != null)
      {
        restoreDatabaseJobLogRecord.Parameters["rst-phase"] = "R_RestorePhaseCompletedDot";
        await jobRunLogger!.WriteAsync(restoreDatabaseJobLogRecord, cancellationToken).ConfigureAwait(false);
      }
    }
  }

  protected override async Task<SourceScriptExecuteResultEnum> DoExecuteScriptAsync(SourceScript script, ScriptExecuteContext context, CancellationToken cancellationToken)
  {
    await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

    // On the command line mysql stops at the first failing statement and says so; from a "source" file it goes on.
    var command = new MySqlCommand(connection, MySqlHelper.EscapeConsoleArgumentValue(script.Text, MySqlProgramEnum.MySql), Logger)
    {
      CommandExecMode = CommandExecModeEnum.CommandLineArg,
      CommandTimeout = script.CommandTimeout == 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(script.CommandTimeout),
      OutputStringReceivedAsync = async (s, ct) => { if(context.JobRunLogger != null) await context.JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ScriptOutputI1", ("text", s), ct).ConfigureAwait(false); },
      ErrorStringReceivedAsync = async (s, ct) => { if(context.JobRunLogger != null) await context.JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "ScriptOutputI1", ("text", s), ct).ConfigureAwait(false); },
    };

    // The escaped script text is passed to mysql as a command-line argument. A script timeout of 0
    // means no limit; otherwise the value is in seconds, so 30 gives 30 seconds. Output lines
    // reach the job run log as Info and error lines as Error, or are dropped when there is no job
    // run logger.
    await command.ExecuteAsync(cancellationToken).ConfigureAwait(false);

    // Success is returned whenever ExecuteAsync returns without throwing.
    return SourceScriptExecuteResultEnum.Success;
  }

  /// <summary>
  /// The settings with the names the MySQL programs take them under: the connection's in the option file of the connection,
  /// the others on the command line of the program that takes them.
  /// </summary>
  internal class MySqlSourceSettings : IMySqlSettings
  {
    public MySqlSourceSettings(IMySqlSettings settings)
    {
      MySqlBinFolder = settings.MySqlBinFolder;
      AuthMethod = settings.AuthMethod;
      // The login path is kept only with the LoginPath method, and when it is kept the user name
      // and password are dropped so that the login path supplies them. If LoginPath is chosen but
      // no path is set, the user name and password stay.
      LoginPath = settings.AuthMethod == MySqlConnectionAuthEnum.LoginPath ? settings.LoginPath : null;
      Host = settings.Host;
      Port = settings.Port;
      UserName = LoginPath == null ? settings.UserName : null;
      UserPassword = LoginPath == null ? settings.UserPassword : null;
      ConnectTimeout = settings.ConnectTimeout;
      CommandTimeout = settings.CommandTimeout;
      MaxPacketSize = settings.MaxPacketSize;
      SshTunnelSettings = settings.SshTunnelSettings;
    }

    public string MySqlBinFolder { get; }
    public MySqlConnectionAuthEnum? AuthMethod { get; }
    [MySqlCliArgument(CliArguments.LoginPath, MySqlProgramEnum.CommonConnection)]
    public string? LoginPath { get; }
    [MySqlCliArgument(CliArguments.Host, MySqlProgramEnum.CommonConnection)]
    public string? Host { get; init; }
    [MySqlCliArgument(CliArguments.Port, MySqlProgramEnum.CommonConnection)]
    public int? Port { get; init; }
    [MySqlCliArgument(CliArguments.User, MySqlProgramEnum.CommonConnection)]
    public string? UserName { get; }
    [MySqlCliArgument(CliArguments.Password, MySqlProgramEnum.CommonConnection)]
    public string? UserPassword { get; }
    [MySqlCliArgument(CliArguments.MySql.ConnectTimeout, MySqlProgramEnum.MySql)]
    public int? ConnectTimeout { get; }
    /// <summary>
    /// Has no program argument attribute, unlike the properties around it; GetCommandTimeout in
    /// MySqlSettingsExt turns it into a TimeSpan.
    /// </summary>
    public int? CommandTimeout { get; }
    // mysqlbinlog does not take it, so it can't go to the option file.
    [MySqlCliArgument(CliArguments.MaxAllowedPacket, MySqlProgramEnum.MySqlDump)]
    public int? MaxPacketSize { get; }
    public Tortevik.Ssh.Common.SshTunnelSettings? SshTunnelSettings { get; }
  }
}
