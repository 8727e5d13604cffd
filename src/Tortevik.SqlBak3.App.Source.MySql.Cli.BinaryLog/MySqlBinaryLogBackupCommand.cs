/*
 * Takes an incremental MySQL binary-log backup that continues a chain begun by a full dump of the
 * same database. ExecuteAsync reads earlier successful results of the job to get the dump's chain
 * id and the last binary log already saved. It then either reuses a binary-log backup the current
 * job run has already recorded as started, or flushes the logs and downloads the closed logs after
 * that point. In both cases it reports the backup start through Context before returning. The
 * server must have binary logging enabled in ROW format, which is checked both before and after
 * the flush.
 */
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.JobRunTracer;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Command;
using Tortevik.SqlBak3.App.Source.MySql.Data;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Source.MySql;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.BinaryLog;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "<Pending>")]
internal class MySqlBinaryLogBackupCommand : AbstractMySqlCommand, IMySqlCommand<SourceObjectBackup>
{
    public MySqlBinaryLogBackupCommand(MySqlConnection connection, ILogger? logger) : base(connection, logger) { }

    /// <summary>
    /// Supplies the database whose results are looked up and the folder the log files are written
    /// to; it is also handed unchanged to the download command.
    /// </summary>
    public required BinaryLogBackupParams BackupParams { get; init; }
    /// <summary>
    /// Supplies the source, job and run ids, the run trace, the result statistics and the start
    /// notification used throughout.
    /// </summary>
    public required BinaryLogBackupContext Context { get; init; }

    /// <summary>
    /// Chooses the range of logs from the newest saved result: from the dump's last log when no
    /// binary-log backup has succeeded yet, otherwise from the log after the previous incremental's
    /// last one.
    /// </summary>
    public async Task<SourceObjectBackup> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        Logger?.LogInformation("Performing \"{host}:{port}\" MySQL Binary Log backup command whith the \"{databaseName}\" database.\r\n" +
            "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
            Connection.Settings.Host, Connection.Settings.Port, BackupParams.Database.Name,
            Context.SourceId, Context.JobId, Context.JobRunId);

        IBackupJobRunTraceInfo? processedJob = Context.JobRunTraceInfo;
        // The newest started binary-log backup of this source in the current run trace; when one
        // exists, its recorded info is reported again instead of flushing and downloading.
        IBackupTraceInfo? processedBackup = processedJob?.Backups
            .Where(x => x.SourceId == Context.SourceId)
            .Where(x => x.BackupType == BackupTypeEnum.MySQL_BinaryLog)
            .Where(x => JobRunTracerUtils.IsBackupStarted(x))
            .Where(x => x.BackupSpecificInfo is not null)
            .OrderByDescending(x => x.BackupStartedAt)
            .FirstOrDefault();

        // Only successful results for this one database that carry specific info are considered,
        // so failed runs never move the starting point.
        IObjectBackupResult[] backupStatistics = await Context.BackupStatistics.GetObjectBackupResultsAsync(Context.SourceId, new[] { BackupParams.Database.Name }, Context.JobId)
            .Where(x => x.IsSuccess)
            .Where(x => x.BackupSpecificInfo is not null)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
        // Without a full dump result there is no chain to continue, so the command stops here.
        MySqlDumpSpecificInfo dumpBackupInfo = backupStatistics
            .Where(x => x.BackupType == BackupTypeEnum.MySql_Dump)
            .Select(x => x.BackupSpecificInfo)
            .OfType<MySqlDumpSpecificInfo>()
            .FirstOrDefault() ?? throw new DevException("Full backup information is not found.");
        Guid chainId = dumpBackupInfo.ChainId ?? throw new NullReferenceException("ChainId of full specific info is null.");
        // Null means no binary-log backup of this job has succeeded yet.
        MySqlBinaryLogSpecificInfo? binLogBackupInfo = backupStatistics
            .Where(x => x.BackupType == BackupTypeEnum.MySQL_BinaryLog)
            .Select(x => x.BackupSpecificInfo)
            .OfType<MySqlBinaryLogSpecificInfo>()
            .FirstOrDefault();

        SourceObjectBackup result;
        MySqlBinaryLogSpecificInfo currentBackupSpecificInfo;
        if (binLogBackupInfo is null)
        {
            MySqlBinaryLogIndexInfo fullBinLogIndex = dumpBackupInfo.LastBinaryLog ?? throw new NullReferenceException("LastBinaryLog of full specific info is null.");
            Logger?.LogDebug("Take \"{host}:{port}\" MySQL binary logs after the first database backup of the job: \"{lastBinaryLog}\".\r\n" +
                "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
                Connection.Settings.Host, Connection.Settings.Port, fullBinLogIndex,
                Context.SourceId, Context.JobId, Context.JobRunId);
            // The >= keeps the dump's own last log, because events written after the dump can
            // still be in it; for example, a dump that recorded log 7 makes the first incremental
            // start at 7.
            if (processedBackup is null)
            {
                (result, currentBackupSpecificInfo) = await BackupBinaryLogAsync(chainId, x => x >= fullBinLogIndex, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                (result, currentBackupSpecificInfo) = CreateSourceObjectBackup(processedBackup, chainId);
            }
        }
        else
        {
            MySqlBinaryLogIndexInfo incBinLogIndex = binLogBackupInfo.LastBinaryLog ?? throw new NullReferenceException("LastBinaryLog of inc specific info is null.");
            Logger?.LogDebug("Take \"{host}:{port}\" MySQL binary logs after the last inc backup: \"{lastBinaryLog}\".\r\n" +
                "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
                Connection.Settings.Host, Connection.Settings.Port, incBinLogIndex,
                Context.SourceId, Context.JobId, Context.JobRunId);
            // The > skips the log the previous incremental already saved; for example, if it ended
            // at log 10, this run starts at 11.
            if (processedBackup is null)
            {
                (result, currentBackupSpecificInfo) = await BackupBinaryLogAsync(chainId, x => x > incBinLogIndex, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                (result, currentBackupSpecificInfo) = CreateSourceObjectBackup(processedBackup, chainId);
            }
        }

        // The specific info passed here carries the dump's chain id on both paths, so the reported
        // backup is linked to its full backup.
        BackupStartedNotificationArgs backupStartedArgs = new(Context.SourceId,
                                                              result.SourceObject.Name,
                                                              result.BackupType,
                                                              result.BackupAt,
                                                              currentBackupSpecificInfo);
        await Context.NotifyBackupStartedAsync(backupStartedArgs, cancellationToken).ConfigureAwait(false);

        // The guard avoids joining the file names into a string when information logging is off.
        if (Logger?.IsEnabled(LogLevel.Information) ?? false)
        {
            Logger?.LogInformation("MySQL binary log backup completed with the specific information: \"{backupSpecificInfo}\".\r\n" +
                "Take binary log files: {files}.\r\n" +
                "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
                currentBackupSpecificInfo, string.Join(", ", result.BackupFiles.Select(x => $"\"{x}\"")),
                Context.SourceId, Context.JobId, Context.JobRunId);
        }

        return result;

    }

    /// <summary>
    /// Builds a result from an already traced backup without contacting the server: it has no
    /// files, its time is the traced start time, and its specific info is copied with the chain id
    /// set to the dump's.
    /// </summary>
    private (SourceObjectBackup result, MySqlBinaryLogSpecificInfo currentBackupSpecificInfo) CreateSourceObjectBackup(IBackupTraceInfo processedBackup, Guid chainId)
    {
        Logger?.LogDebug("Take backup information using the processed backup information:\r\n" +
            "ObjectName: \"{objectName}\"; BackupType: \"{backupType}\"; StartedAt: \"{startedAt}\"; BackupSpecificInfo: \"{backupSpecificInfo}\".\r\n" +
            "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
            processedBackup.ObjectName, processedBackup.BackupType, processedBackup.StartedAt, processedBackup.BackupSpecificInfo,
            Context.SourceId, Context.JobId, Context.JobRunId);

        // Any other kind of specific info in the trace is treated as a programming error.
        MySqlBinaryLogSpecificInfo binLogBackupInfo = processedBackup.BackupSpecificInfo as MySqlBinaryLogSpecificInfo
            ?? throw new DevException($"{typeof(MySqlBinaryLogSpecificInfo)} backup specific expected.");
        binLogBackupInfo = binLogBackupInfo with
        {
            ChainId = chainId
        };
        SourceObjectBackup result = new(new MySqlDatabase("my-bin-log"),
                                        BackupTypeEnum.MySQL_BinaryLog,
                                        processedBackup.StartedAt,
                                        Enumerable.Empty<string>());

        return (result, binLogBackupInfo);
    }

    /// <summary>
    /// Flushes the logs, selects the closed logs that satisfy the condition, downloads them, and
    /// returns the files together with their first and last log and the chain id.
    /// </summary>
    private async Task<(SourceObjectBackup result, MySqlBinaryLogSpecificInfo currentBackupSpecificInfo)> BackupBinaryLogAsync(Guid chainId,
                                                                                                                               Func<MySqlBinaryLogIndexInfo, bool> condition,
                                                                                                                               CancellationToken cancellationToken)
    {
        (BinaryLogInfo binLogInfo, DateTimeOffset flushedAt) = await FlushBinaryLogAsync(cancellationToken).ConfigureAwait(false);

        // SkipLast(1) drops the newest log, which FLUSH LOGS has just opened and which is still
        // being written; for example, after a flush the list 5, 6, 7, 8 becomes 5, 6, 7, and the
        // condition >= 6 leaves 6 and 7.
        MySqlBinaryLogIndexInfo[] binLogs = await new MySqlCommand(this,
                                                                   "SHOW BINARY LOGS;",
                                                                   Logger).SelectAsync<MySqlBinaryLogRecord>()
            .SkipLast(1)
            .Select(x => x.CreateIndexInfo())
            .Where(x => condition(x))
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        // First and Last throw when no closed log satisfies the condition, so an empty range ends
        // the command before any folder or file is created.
        MySqlBinaryLogSpecificInfo backupSpecificInfo = new(binLogs.First(), binLogs.Last(), chainId);

        string backupFolder = BackupParams.BackupFolder;
        // The folder is created only when missing, so existing files in it are left as they are.
        if (!Directory.Exists(backupFolder))
        {
            Directory.CreateDirectory(backupFolder);
        }

        // The download command receives exactly the filtered log list, so the files it returns
        // match the range in the specific info.
        MySqlBinaryLogDownloadCommand command = new MySqlBinaryLogDownloadCommand(this, Logger)
        {
            BinaryLogIndexes = binLogs,
            BackupParams = BackupParams,
            Context = Context
        };
        string[] backupFiles = await command.ExecuteAsync(cancellationToken).ConfigureAwait(false);

        // The backup time is the moment of the flush rather than the end of the download, so the
        // next backup's range begins where this one's logs were closed.
        SourceObjectBackup result = new(new MySqlDatabase("my-bin-log"),
                                        BackupTypeEnum.MySQL_BinaryLog,
                                        flushedAt,
                                        backupFiles);

        return (result, backupSpecificInfo);
    }

    /// <summary>
    /// Checks the server configuration, runs FLUSH LOGS so the current log is closed and a new one
    /// started, records the time, and loads and checks the configuration again.
    /// </summary>
    private async Task<(BinaryLogInfo binLogInfo, DateTimeOffset flushedAt)> FlushBinaryLogAsync(CancellationToken cancellationToken)
    {
        BinaryLogInfo binLogInfo = await BinaryLogInfo.LoadAsync(Connection, Logger, cancellationToken).ConfigureAwait(false);
        EnsureBinaryLogConfiguration(binLogInfo, Logger);

        Logger?.LogInformation("Flushing binary logs for the \\\"{host}:{port}\\\" MySQL.\r\n" +
            "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
            Connection.Settings.Host, Connection.Settings.Port,
            Context.SourceId, Context.JobId, Context.JobRunId);

        await new MySqlCommand(Connection,
                               "FLUSH LOGS;",
                               Logger).ExecuteAsync(cancellationToken)
            .ConfigureAwait(false);

        Logger?.LogInformation("Binary logs for the \\\"{host}:{port}\\\" MySQL successfully flushed.\r\n" +
            "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
            Connection.Settings.Host, Connection.Settings.Port,
            Context.SourceId, Context.JobId, Context.JobRunId);

        // The timestamp uses the local clock and is taken after the flush has completed.
        DateTimeOffset flushedAt = DateTimeOffset.Now;

        // Loading again after the flush makes a configuration change during the flush fail the
        // backup.
        binLogInfo = await BinaryLogInfo.LoadAsync(Connection, Logger, cancellationToken).ConfigureAwait(false);
        EnsureBinaryLogConfiguration(binLogInfo, Logger);

        return (binLogInfo, flushedAt);
    }

    /// <summary>
    /// Throws MySqlConfigurationException when binary logging is off or not in ROW format, after
    /// logging the error.
    /// </summary>
    private static void EnsureBinaryLogConfiguration(BinaryLogInfo binLogInfo, ILogger? logger)
    {
        if (!binLogInfo.IsEnabled)
        {
            logger?.LogError("MySQL Binary Log is disabled.");

            throw new MySqlConfigurationException("MySQL Binary Log is disabled.");
        }

        // The comparison ignores case, so a format reported as "row" is accepted.
        if (!"ROW".Equals(binLogInfo.Format, StringComparison.OrdinalIgnoreCase))
        {
            logger?.LogError("Unexpected MySQL Binary Log format. Expected: \"{expectedBinLogFormat}\", current: \"{currentBinLogFormat}\".",
                "ROW", binLogInfo.Format);

            throw new MySqlConfigurationException("MySQL Binary Log format is not \"ROW\".");
        }
    }
}
