/*
 * Carries the per-run data a binary log backup needs: optional job and run ids, trace info and
 * temporary objects handler, plus the required source id, backup-started notifier and statistics
 * sink.
 */
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.TemporaryObjects;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.BinaryLog;

internal class BinaryLogBackupContext
{
    public string? JobId { get; init; }
    public string? JobRunId { get; init; }
    public required string SourceId { get; init; }
    public IBackupJobRunTraceInfo? JobRunTraceInfo { get; init; }
    public required BackupStartedAsyncNotifier NotifyBackupStartedAsync { get; init; }
    public required IBackupStatistics BackupStatistics { get; init; }
    public ITemporaryObjectsHandler? TemporaryObjectsHandler { get; init; }
}
