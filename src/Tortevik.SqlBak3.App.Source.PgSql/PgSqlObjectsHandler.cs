/*
 * Serves PostgreSQL as a backup source: it lists and looks up databases, reports the server
 * version, backs up a database as a dump, restores dumps and runs scripts. Each operation opens
 * its own PgSqlConnection through OpenConnectionAsync and disposes it when finished. That
 * connection is built from a settings snapshot taken at construction plus services resolved from
 * the provider. Backup resolves the target folder, picks the database, checks the backup type,
 * runs a dump command and then marks its job log record completed. Restore applies the given
 * backups oldest first over one connection and accepts only full dump backups.
 */
namespace Tortevik.SqlBak3.App.Source.PgSql;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.PgSql.Cli;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Command;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Dump;
using Tortevik.SqlBak3.App.Source.PgSql.Data;
using Tortevik.SqlBak3.App.Source.PgSql.Helpers;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public sealed class PgSqlObjectsHandler: AbstractSourceObjectsHandler
{
  /// <summary>
  /// Property-by-property snapshot of the settings passed to the constructor, read by every new
  /// connection.
  /// </summary>
  private readonly IPgSqlSettings _pgSqlSettings;
  /// <summary>
  /// Server version record, null until the first GetPgSqlVersionAsync call fills it; later calls
  /// reuse it without opening a connection.
  /// </summary>
  private PgSqlVersionRecord? _pgSqlVersionRecord;

  static PgSqlObjectsHandler()
  {
    // Registers the code-page encodings provider once per process, before the first instance is
    // created, so that Encoding.GetEncoding can resolve code pages beyond the few built into .NET.
    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
  }

  /// <summary>
  /// The string protector and logger come from the provider; GetService returns null for
  /// unregistered services, which is why Logger is used with the null-conditional operator.
  /// </summary>
  public PgSqlObjectsHandler(IServiceProvider serviceProvider, IPgSqlSettings settings, string workingFolder)
    : base(serviceProvider.GetService<Tortevik.Utils.Security.IStringProtector>(), serviceProvider.GetService<ILogger<PgSqlObjectsHandler>>())
  {
    ServiceProvider = serviceProvider;
    WorkingFolder = workingFolder;

    _pgSqlSettings = new PgSqlSourceSettings(settings);
  }

  internal IServiceProvider ServiceProvider { get; }

  internal string WorkingFolder { get; }

  /// <summary>
  /// Resolved from the provider on every access rather than cached, and handed to each new
  /// connection.
  /// </summary>
  internal Tortevik.TemporaryObjects.ITemporaryObjectsHandler TemporaryObjectsHandler => ServiceProvider.GetService<Tortevik.TemporaryObjects.ITemporaryObjectsHandler>();

  internal Tortevik.Ssh.Common.ISshTunnelManager SshTunnelManager => ServiceProvider.GetService<Tortevik.Ssh.Common.ISshTunnelManager>();

  protected override Task<SourceObjectBackup> DoBackupObjectAsync(SourceObjectBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken)
  {
    // The as-cast yields null for both a null argument and params of another type, so either case
    // throws here.
    var pgSqlDbBakParams = backupParams as PgSqlDatabaseBackupParams ?? throw new Tortevik.Common.DevException($"Expected \"{typeof(PgSqlDatabaseBackupParams)}\".");

    return BackupDatabaseAsync(pgSqlDbBakParams, context, cancellationToken);
  }

  private async Task<SourceObjectBackup> BackupDatabaseAsync(PgSqlDatabaseBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken)
  {
    Logger?.LogInformation("Backup \"{databaseName}\" PostgreSQL database with \"{backupType}\" backup type.\r\nSourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
      backupParams.SourceObject.Name, backupParams.BackupType, context.SourceId, context.JobId, context.JobRunId);

    var jobRunLogger = context.JobRunLogger;

    BackupTypeEnum backupType;

    // The folder is resolved before any connection is opened, so a resolution failure costs no
    // connection.
    var backupFolder = await ResolvePathAsync(context.PathResolver, backupParams.BackupFolder, cancellationToken).ConfigureAwait(false);

    // The connection is disposed when the method exits, whether it returns or throws.
    await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

    // A SourceObject that is already a PgSqlDatabase is used as is; otherwise the name is looked
    // up on a second, short-lived connection, which throws SourceObjectNotFoundException if the
    // database is absent.
    var database = backupParams.SourceObject as PgSqlDatabase ?? await GetDatabaseAsync(backupParams.SourceObject.Name, cancellationToken).ConfigureAwait(false);

    backupType = await EvaluateBackupTypeAsync(connection, database, backupParams.BackupType, backupParams, context, cancellationToken).ConfigureAwait(false);
    // With the current evaluation a valid type maps to itself and anything else throws, so this
    // message is not logged.
    if(backupType != backupParams.BackupType)
    {
      Logger?.LogInformation("Backup type of \"{databaseName}\" PostgreSQL database changed from \"{oldBackupType}\" to \"{newBackupType}\".\r\nSourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
        database.Name, backupParams.BackupType, backupType, context.SourceId, context.JobId, context.JobRunId);
    }

    // The record starts in the processing phase and is kept so the same record can be rewritten as
    // completed; it is null when the context has no job run logger.
    var backupDatabaseJobLogRecord = jobRunLogger == null ? null : await jobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ObjectBackupI4",
      ("obj-name", database.Name),
      ("bak-type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(backupType)),
      ("obj-kind", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(SourceObjectKindEnum.Database)),
      ("bak-phase", "R_BackupPhaseProcessingDots"),
      cancellationToken);

    // Only the dump type is handled; any other value leaves the switch and reaches the throw
    // below.
    switch(backupType)
    {
      case BackupTypeEnum.PgSQL_Dump:
        {
          var dumpBackupParams = new DumpBackupParams(backupParams) { Database = database, BackupFolder = backupFolder };
          var dumpBackupContext = new DumpBackupContext(context);
          var backupCommand = new PgSqlDumpBackupCommand(connection, Logger) { BackupParams = dumpBackupParams, BackupContext = dumpBackupContext };

          var result = await backupCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);

          // The record is rewritten only after the dump succeeds; if ExecuteAsync throws, the log
          // keeps showing the processing phase.
          if(backupDatabaseJobLogRecord != null)
          {
            backupDatabaseJobLogRecord.Parameters["bak-phase"] = "R_BackupPhaseCompletedDot";
            await jobRunLogger!.WriteAsync(backupDatabaseJobLogRecord, cancellationToken).ConfigureAwait(false);
          }

          return result;
        }
    }

    throw new Tortevik.Common.DevException($"Backup type \"{backupType}\" is not implemented for \"{nameof(PgSqlDatabase)}\".");
  }

  /// <summary>
  /// Checks that the requested type belongs to PostgreSQL and maps it to the type actually run. Any
  /// exception other than a cancellation for this token is wrapped in SourceUnexpectedException
  /// with the database name, while cancellations propagate unchanged.
  /// </summary>
  private Task<BackupTypeEnum> EvaluateBackupTypeAsync(PgSqlConnection connection, PgSqlDatabase database, BackupTypeEnum expectedBackupType, PgSqlDatabaseBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken)
  {
    try
    {
      EnsureBackupTypeIsValid(expectedBackupType);

      BackupTypeEnum backupType;

      backupType = expectedBackupType switch
      {
        BackupTypeEnum.PgSQL_Dump => BackupTypeEnum.PgSQL_Dump,
        _ => throw new Tortevik.Common.DevException($"Unsupported backup type: {expectedBackupType}."),
      };

      return Task.FromResult(backupType);
    }
    catch(Exception ex) when(!ex.IsCancellationException(cancellationToken))
    {
      throw new SourceUnexpectedException(string.Format(SqlBak3.App.Source.PgSql.PgSqlStrings.ERROR_FailedToEvaluateBackupType1, database.Name), ex);
    }
  }

  private async Task<PgSqlConnection> OpenConnectionAsync(CancellationToken cancellationToken)
  {
    // The caller owns the returned connection and must dispose it.
    var connection = new PgSqlConnection(_pgSqlSettings, WorkingFolder, TemporaryObjectsHandler, SshTunnelManager, Logger);

    try
    {
      await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
    }
    catch
    {
      // If opening fails, the half-built connection is disposed here, because the caller never
      // receives it; the original exception is then rethrown.
      await connection.DisposeAsync().ConfigureAwait(false);

      throw;
    }

    return connection;
  }

  private static void EnsureBackupTypeIsValid(BackupTypeEnum backupType)
  {
    // Rejects backup types that belong to another source type, such as types for other database
    // engines.
    var sourceType = backupType.GetSourceType();

    if(sourceType != SourceTypeEnum.PgSql)
    {
      throw new Tortevik.Common.DevException($"Backup type {backupType} not valid for source {SourceTypeEnum.PgSql}.");
    }
  }

  protected override Task<string> DoResolvePathAsync(SqlBak3.App.Common.IPathResolver pathResolver, string path, CancellationToken cancellationToken)
  {
    // Paths need no resolution for this source and are returned exactly as given.
    return Task.FromResult(path);
  }

  protected override async Task<string> DoGetSourceInfoAsync(CancellationToken cancellationToken)
  {
    var pgSqlVersionRecord = await GetPgSqlVersionAsync(cancellationToken).ConfigureAwait(false);

    // The raw version record is parsed into the version value that fills the SourceInfo2 format
    // together with the DBMS name.
    pgSqlVersionRecord.Parse(out var pgSqlVersion);

    return string.Format(PgSqlStrings.SourceInfo2, PgSqlStrings.DBMS_Name, pgSqlVersion);
  }

  private async Task<PgSqlVersionRecord> GetPgSqlVersionAsync(CancellationToken cancellationToken)
  {
    if(_pgSqlVersionRecord == null)
    {
      // The connection is opened only on a cache miss and closed as soon as the version is read.
      await using(var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
      {
        _pgSqlVersionRecord = await connection.GetPgSqlVersionRecordAsync(cancellationToken).ConfigureAwait(false);
      }
    }

    return _pgSqlVersionRecord;
  }

  public override Task<SourceObjectTypeEnum> GetObjectTypeAsync(string name, CancellationToken cancellationToken = default)
  {
    // The type is derived from the name alone, without contacting the server.
    var result = PgSqlHelper.GetObjectTypeByName(name);

    return Task.FromResult(result);
  }

  protected override async Task<SourceObject> DoGetObjectAsync(string name, CancellationToken cancellationToken)
  {
    return await GetDatabaseAsync(name, cancellationToken).ConfigureAwait(false);
  }

  private async Task<PgSqlDatabase> GetDatabaseAsync(string name, CancellationToken cancellationToken)
  {
    // The name is escaped as a psql console argument before it is put into the query text, so
    // quotes or special characters in it do not break the command.
    var dbName = PgSqlHelper.EscapeConsoleArgumentValue(name, PgSqlProgramEnum.PgSql, false);

    var commandText = PgSqlDatabaseRecord.GetSelectItemCommandText(dbName);

    await using var connection = await OpenConnectionAsync(cancellationToken);

    var command = new PgSqlCommand(connection, commandText, Logger);

    var dbRecord = await command.SelectAsync<PgSqlDatabaseRecord>().FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false)
      ?? throw new SourceObjectNotFoundException(name, SourceObjectKindEnum.Database);

    // The returned database carries the name as reported by the server, not the name passed in.
    return new PgSqlDatabase(dbRecord.DatName);
  }

  protected override IAsyncEnumerable<SourceObject> DoGetObjectsAsync()
  {
    // No token is passed here; a caller cancels the enumeration through WithCancellation, which
    // the EnumeratorCancellation attribute routes into the iterator's token.
    return GetDatabasesAsync();
  }

  private async IAsyncEnumerable<PgSqlDatabase> GetDatabasesAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
  {
    // The connection lives for the whole enumeration and is disposed when iteration ends or the
    // enumerator is disposed early.
    await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

    // pg_database lists every database on the server, including template databases.
    var commandText = "SELECT datname FROM pg_database;";

    var command = new PgSqlCommand(connection, commandText, Logger);

    await foreach(var record in command.SelectAsync<PgSqlDatabaseRecord>().WithCancellation(cancellationToken).ConfigureAwait(false))
    {
      yield return new PgSqlDatabase(record.DatName);
    }
  }

  protected override Task DoRestoreObjectAsync(SourceObjectRestoreParams restoreParams, ObjectRestoreContext context, CancellationToken cancellationToken)
  {
    PgSqlDatabaseRestoreParams? pgSqlDbRestoreParams = restoreParams as PgSqlDatabaseRestoreParams ?? throw new Tortevik.Common.DevException($"Expected \"{typeof(PgSqlDatabaseRestoreParams)}\".");

    return RestoreDatabaseAsync(pgSqlDbRestoreParams, context, cancellationToken);
  }

  private async Task RestoreDatabaseAsync(PgSqlDatabaseRestoreParams restoreParams, ObjectRestoreContext context, CancellationToken cancellationToken)
  {
    var jobRunLogger = context.JobRunLogger;

    await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

    // Backups are applied in ascending BackupAt order over one shared connection.
    foreach(var backup in restoreParams.Backups.OrderBy(x => x.BackupAt))
    {
      // Each backup is validated before its log record is written, so an invalid backup stops the
      // restore without a progress entry.
      EnsureBackupTypeIsValid(backup.BackupType);

      var backupKind = backup.BackupType.GetBackupKind();

      if(backupKind != BackupKindEnum.Full)
      {
        throw new Tortevik.Common.DevException($"Only \"{BackupKindEnum.Full}\" backup supported. Unexpected backup: \"{backupKind}\".");
      }

      var restoreDatabaseJobLogRecord = jobRunLogger == null ? null : await jobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "DB_RestoreProgressI4",
        ("obj-name", restoreParams.TargetObjectName),
        ("bak-type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(backup.BackupType)),
        ("bak-time", JobRunLoggerUtils.ToParameterValue(backup.BackupAt)),
        ("rst-phase", "R_RestorePhaseRestoringDots"),
        cancellationToken);

      switch(backup.BackupType)
      {
        case BackupTypeEnum.PgSQL_Dump:
          {
            // Single throws unless the backup has exactly one file, the dump to restore.
            var pgRestoreCommand = new PgSqlDumpRestoreCommand(connection, Logger) { DumpFilePath = backup.BackupFiles.Single(), RestoreParams = restoreParams };

            // Tracing happens only when both a tracer and a backup tag are present; otherwise
            // restorePointTraceInfo stays null and the finally block skips tracing.
            var restorePointTraceInfo = context.JobRunTracer == null || backup.Tag == null ? null : await context.JobRunTracer.TraceRestorePointStartedAsync(backup.Tag, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
            var isRestored = false;
            try
            {
              await pgRestoreCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);
              isRestored = true;
            }
            finally
            {
              // The finish is reported with CancellationToken.None so that it is still recorded
              // after a cancelled or failed restore, with isRestored left false in that case.
              if(restorePointTraceInfo != null) await context.JobRunTracer!.TraceRestorePointFinishedAsync(restorePointTraceInfo, DateTime.UtcNow, isRestored, CancellationToken.None).ConfigureAwait(false);
            }

            // As in backup, the completed phase is written only when the restore command returned
            // normally.
            if(restoreDatabaseJobLogRecord != null)
            {
              restoreDatabaseJobLogRecord.Parameters["rst-phase"] = "R_RestorePhaseCompletedDot";
              await jobRunLogger!.WriteAsync(restoreDatabaseJobLogRecord, cancellationToken).ConfigureAwait(false);
            }

            break;
          }

        default:
          throw new Tortevik.Common.DevException($"Backup type \"{backup.BackupType}\" is not implemented for \"{nameof(PgSqlDatabase)}\".");
      }
    }
  }

  protected override async Task<SourceScriptExecuteResultEnum> DoExecuteScriptAsync(SourceScript script, ScriptExecuteContext context, CancellationToken cancellationToken)
  {
    // Script failures surface as exceptions from opening or executing, so reaching the return
    // means the script succeeded.
    await using var connection = await OpenConnectionAsync(cancellationToken);

    var command = CreatePgSqlCliCommand(connection, script, context);

    await command.ExecuteAsync(cancellationToken);

    return SourceScriptExecuteResultEnum.Success;
  }

  private PgSqlCommand CreatePgSqlCliCommand(PgSqlConnection connection, SourceScript script, ScriptExecuteContext context)
  {
    return new PgSqlCommand(connection, script.Text, Logger)
    {
      CommandTimeout = script.CommandTimeout == 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(script.CommandTimeout),
      OutputStringReceivedAsync = async (s, ct) => { if(context.JobRunLogger != null) await context.JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ScriptOutputI1", ("text", s), ct).ConfigureAwait(false); },
      ErrorStringReceivedAsync = async (s, ct) => { if(context.JobRunLogger != null) await context.JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "ScriptOutputI1", ("text", s), ct).ConfigureAwait(false); },
    };
  }

  /// <summary>
  /// Snapshot of the caller's settings; Host, Port and UserName carry PgSqlCliArgument attributes
  /// with the names host, port and username. Only Host and Port have init accessors; the other
  /// properties are get-only and set once in the constructor.
  /// </summary>
  internal class PgSqlSourceSettings: IPgSqlSettings
  {
    public PgSqlSourceSettings(IPgSqlSettings settings)
    {
      PgSqlBinFolder = settings.PgSqlBinFolder;
      Host = settings.Host;
      Port = settings.Port;
      ConnectedDatabase = settings.ConnectedDatabase;
      UserName = settings.UserName;
      UserPassword = settings.UserPassword;
      ConnectTimeout = settings.ConnectTimeout;
      CommandTimeout = settings.CommandTimeout;
      SshTunnelSettings = settings.SshTunnelSettings;
      Encoding = settings.Encoding;
    }

    [SqlBak3.App.Source.PgSql.Cli.PgSqlCliArgument("host")]
    public string Host { get; init; }
    [SqlBak3.App.Source.PgSql.Cli.PgSqlCliArgument("port")]
    public int? Port { get; init; }
    public string? PgSqlBinFolder { get; }
    public string? ConnectedDatabase { get; }
    [SqlBak3.App.Source.PgSql.Cli.PgSqlCliArgument("username")]
    public string? UserName { get; }
    public string? UserPassword { get; }
    public int? ConnectTimeout { get; }
    public int? CommandTimeout { get; }
    public Tortevik.Ssh.Common.SshTunnelSettings? SshTunnelSettings { get; }
    public string? Encoding { get; }
  }
}
