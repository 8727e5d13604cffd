/*
 * Contract for recording a restore job run step by step. The run is started first, and the
 * returned run trace is passed in to start each restore operation. That restore trace in turn
 * starts downloads and event handlers. Download traces then anchor the decompression, per-file and
 * restore-point calls, and each started step is closed by its matching finished call.
 */
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;

public interface IRestoreJobRunTracer : IJobRunTracer
{
    /// <summary>
    /// Loads an existing run's trace by id, as an alternative to starting a new run.
    /// </summary>
    Task<IRestoreJobRunTraceInfo> LoadRestoreJobRunTraceInfoAsync(
        string jobRunId, CancellationToken cancellationToken = default);

    Task<IRestoreJobRunTraceInfo> TraceRestoreJobRunStartedAsync(
        string jobId, string jobRunId,
        DateTime startedAt, JobStartModeEnum startMode,
        CancellationToken cancellationToken = default);

    Task<IRestoreTraceInfo> TraceRestoreOperationStartedAsync(
        IRestoreJobRunTraceInfo jobRunTraceInfo, string uniqueTargetId,
        SourceObjectKindEnum objectKind, string sourceObjectName, string targetObjectName,
        bool isVerifyOnly, DateTime startedAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// isSuccess defaults to null, so a caller may close an operation without reporting an outcome.
    /// Unlike TraceRestoreFinishedAsync, this call also takes a finish time.
    /// </summary>
    Task TraceRestoreOperationFinishedAsync(
        IRestoreTraceInfo restoreTraceInfo, DateTime finishedAt, bool? isSuccess = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Records only the restore's result, with no timestamp; isSuccess is optional here too.
    /// </summary>
    Task TraceRestoreFinishedAsync(
        IRestoreTraceInfo restoreTraceInfo, bool? isSuccess = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The size and fileCount given at start are separate from the size and file count that
    /// TraceDecompressionFinishedAsync reports afterwards.
    /// </summary>
    Task<IDownloadTraceInfo> TraceDownloadStartedAsync(
        IRestoreTraceInfo restoreTraceInfo, BackupTypeEnum backupType, DateTime backupAt,
        string uniqueStorageId, StorageLocationInfo locationInfo,
        string path, long size, int fileCount, DateTime startedAt,
        CancellationToken cancellationToken = default);

    Task TraceDownloadFinishedAsync(
        IDownloadTraceInfo downloadTraceInfo, DateTime finishedAt, bool? isSuccess,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The decompression calls return no trace object, so both are keyed on the download's trace
    /// and should be paired on it.
    /// </summary>
    Task TraceDecompressionStartedAsync(
        IDownloadTraceInfo downloadTraceInfo, ArchiveEngineEnum archiveEngine,
        DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceDecompressionFinishedAsync(
        IDownloadTraceInfo downloadTraceInfo, long size, int fileCount,
        DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default);

    /// <summary>
    /// Per-file traces hang off a download, so TraceDownloadStartedAsync must run before this call.
    /// </summary>
    Task<IDownloadFileTraceInfo> TraceDownloadFileStartedAsync(
        IDownloadTraceInfo downloadTraceInfo, string relativePath, string nativeId,
        long size, DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceDownloadFileFinishedAsync(
        IDownloadFileTraceInfo downloadFileTraceInfo, DateTime finishedAt, bool isSuccess,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A restore point is tied to a download rather than directly to the restore.
    /// </summary>
    Task<IRestorePointTraceInfo> TraceRestorePointStartedAsync(
        IDownloadTraceInfo downloadTraceInfo, DateTime startedAt,
        CancellationToken cancellationToken = default);

    Task TraceRestorePointFinishedAsync(
        IRestorePointTraceInfo restorePointTraceInfo, DateTime finishedAt, bool isSuccess,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Event handlers attach to a restore operation and carry the job-run event type alongside the
    /// handler type.
    /// </summary>
    Task<IRestoreEventHandlerTraceInfo> TraceEventHandlerStartedAsync(
        IRestoreTraceInfo restoreTraceInfo, JobRunEventTypeEnum eventType,
        EventHandlerTypeEnum eventHandlerType, DateTime startedAt,
        CancellationToken cancellationToken = default);

    Task TraceEventHandlerFinishedAsync(
        IRestoreEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt,
        bool isSuccess, CancellationToken cancellationToken = default);
}
