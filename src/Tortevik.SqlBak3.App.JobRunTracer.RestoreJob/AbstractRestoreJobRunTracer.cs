/*
 * Enforces the order of a restore job run's trace events and hands each accepted event to an
 * abstract Do… method that a subclass implements to record it. Each public Trace… method for an
 * operation or its parts runs its JobRunTracerUtils checks on the trace objects passed in before
 * calling its Do… counterpart. Within a restore operation, a download is finished before its
 * decompression starts, and both come before that download's restore point; restore points precede
 * the restore stage's finish, which precedes the operation's finish. Finishing an operation as
 * failed closes every still-open child as failed, from the bottom up.
 */
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Jobs.Ext;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;

/// <summary>
/// Restore job run tracer base.
/// </summary>
public abstract class AbstractRestoreJobRunTracer(ILogger logger) : AbstractJobRunTracer(logger), IRestoreJobRunTracer
{
    public Task<IRestoreJobRunTraceInfo> LoadRestoreJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken = default) =>
        DoLoadRestoreJobRunTraceInfoAsync(jobRunId, cancellationToken);

    protected abstract Task<IRestoreJobRunTraceInfo> DoLoadRestoreJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken);

    /// <summary>
    /// The base class's generic load and the restore-specific public load both end in this one
    /// abstract loader, so a subclass writes the loading code once and the result is only widened
    /// to IJobRunTraceInfo.
    /// </summary>
    protected override async Task<IJobRunTraceInfo> DoLoadJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken) =>
        await DoLoadRestoreJobRunTraceInfoAsync(jobRunId, cancellationToken).ConfigureAwait(false);

    public Task<IRestoreJobRunTraceInfo> TraceRestoreJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken = default) =>
        DoTraceRestoreJobRunStartedAsync(jobId, jobRunId, startedAt, startMode, cancellationToken);

    protected abstract Task<IRestoreJobRunTraceInfo> DoTraceRestoreJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken);

    /// <summary>
    /// Same funnel as loading: start requests from the base class reach the restore-specific
    /// abstract method.
    /// </summary>
    protected override async Task<IJobRunTraceInfo> DoTraceJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken) =>
        await DoTraceRestoreJobRunStartedAsync(jobId, jobRunId, startedAt, startMode, cancellationToken).ConfigureAwait(false);

    public Task<IRestoreTraceInfo> TraceRestoreOperationStartedAsync(IRestoreJobRunTraceInfo jobRunTraceInfo, string uniqueTargetId, SourceObjectKindEnum objectKind, string sourceObjectName, string targetObjectName, bool isVerifyOnly, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // The job run must not be finished; the target id, object names, kind and verify-only flag
        // go to the subclass without further checks.
        JobRunTracerUtils.EnsureNotFinished(jobRunTraceInfo);

        return DoTraceRestoreOperationStartedAsync(jobRunTraceInfo, uniqueTargetId, objectKind, sourceObjectName, targetObjectName, isVerifyOnly, startedAt, cancellationToken);
    }

    protected abstract Task<IRestoreTraceInfo> DoTraceRestoreOperationStartedAsync(IRestoreJobRunTraceInfo jobRunTraceInfo, string uniqueTargetId, SourceObjectKindEnum objectKind, string sourceObjectName, string targetObjectName, bool isVerifyOnly, DateTime startedAt, CancellationToken cancellationToken);

    /// <summary>
    /// Closes a restore operation. With isSuccess false, whatever is still open under it is closed
    /// as failed; with true or null, the children are checked instead of closed, null being
    /// replaced by what IsAllFinishedSuccessfully gives for the operation.
    /// </summary>
    public async Task TraceRestoreOperationFinishedAsync(IRestoreTraceInfo restoreTraceInfo, DateTime finishedAt, bool? isSuccess = null, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(restoreTraceInfo);

        // Failure path, bottom up: downloads and their decompressions first, then restore points,
        // then the restore stage, then event handlers.
        if (isSuccess == false)
        {
            foreach (var download in restoreTraceInfo.Downloads)
            {
                if (!JobRunTracerUtils.IsDownloadFinished(download))
                {
                    // Finishing the download as failed also closes its open files, through the
                    // failure path of TraceDownloadFinishedAsync.
                    await TraceDownloadFinishedAsync(download, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
                else if (JobRunTracerUtils.IsDecompressionStarted(download) && !JobRunTracerUtils.IsDecompressionFinished(download))
                {
                    // A finished download whose decompression started but did not end is closed as
                    // failed with size 0 and file count 0, as no output figures are known here.
                    await TraceDecompressionFinishedAsync(download, 0, 0, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }

            // Restore points are closed before the restore stage because TraceRestoreFinishedAsync
            // runs EnsureFinished on each of them.
            foreach (var restorePoint in restoreTraceInfo.RestorePoints)
            {
                if (!JobRunTracerUtils.IsFinished(restorePoint))
                {
                    await TraceRestorePointFinishedAsync(restorePoint, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }

            if (!JobRunTracerUtils.IsRestoreFinished(restoreTraceInfo))
            {
                // The stage is closed with an explicit false, so its result is not derived from
                // the restore points.
                await TraceRestoreFinishedAsync(restoreTraceInfo, false, cancellationToken).ConfigureAwait(false);
            }

            // Event handlers are closed last, after the restore stage.
            foreach (var eventHandler in restoreTraceInfo.EventHandlers)
            {
                if (!JobRunTracerUtils.IsFinished(eventHandler))
                {
                    await TraceEventHandlerFinishedAsync(eventHandler, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        else
        {
            if (!isSuccess.HasValue)
            {
                // A null result is derived once here and then used for every check below and for
                // the subclass call.
                isSuccess = JobRunTracerUtils.IsAllFinishedSuccessfully(restoreTraceInfo);
            }

            JobRunTracerUtils.EnsureDownloadsFinished(restoreTraceInfo);
            // The restore stage is checked only on success or when at least one restore point
            // exists; a failed operation that never reached a restore point may end without the
            // restore stage being finished.
            if (isSuccess.Value || restoreTraceInfo.RestorePoints.Any())
            {
                JobRunTracerUtils.EnsureRestoreFinished(restoreTraceInfo, isSuccess.Value);
            }

            foreach (var eventHandler in restoreTraceInfo.EventHandlers)
            {
                // On this path event handlers are checked, not closed.
                JobRunTracerUtils.EnsureFinished(eventHandler, isSuccess.Value);
            }
        }

        // isSuccess has a value on both paths here: false from the failure branch, or the given or
        // derived value.
        await DoTraceRestoreOperationFinishedAsync(restoreTraceInfo, finishedAt, isSuccess.Value, cancellationToken).ConfigureAwait(false);
    }

    protected abstract Task DoTraceRestoreOperationFinishedAsync(IRestoreTraceInfo restoreTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    public Task TraceRestoreFinishedAsync(IRestoreTraceInfo restoreTraceInfo, bool? isSuccess = null, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(restoreTraceInfo);
        JobRunTracerUtils.EnsureRestoreNotFinished(restoreTraceInfo);

        // A missing result is true only when there is at least one restore point and every point
        // has IsSuccess true; a point whose IsSuccess is null counts as failed. Example: points
        // true and null give false, and no points at all also give false.
        isSuccess ??= restoreTraceInfo.RestorePoints.Any() && restoreTraceInfo.RestorePoints.All(p => p.IsSuccess.GetValueOrDefault());

        foreach (var restorePoint in restoreTraceInfo.RestorePoints)
        {
            // Each point is checked against the resolved result, not against the caller's original
            // null.
            JobRunTracerUtils.EnsureFinished(restorePoint, isSuccess.Value);
        }

        return DoTraceRestoreFinishedAsync(restoreTraceInfo, isSuccess.Value, cancellationToken);
    }

    protected abstract Task DoTraceRestoreFinishedAsync(IRestoreTraceInfo restoreTraceInfo, bool isSuccess, CancellationToken cancellationToken);

    public Task<IDownloadTraceInfo> TraceDownloadStartedAsync(IRestoreTraceInfo restoreTraceInfo, BackupTypeEnum backupType, DateTime backupAt, string uniqueStorageId, StorageLocationInfo locationInfo, string path, long size, int fileCount, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(restoreTraceInfo);
        // A download may start only while EnsureRestorePointsNotStarted holds for the operation,
        // so downloads are traced before the operation's restore points.
        JobRunTracerUtils.EnsureRestorePointsNotStarted(restoreTraceInfo);

        return DoTraceDownloadStartedAsync(restoreTraceInfo, backupType, backupAt, uniqueStorageId, locationInfo, path, size, fileCount, startedAt, cancellationToken);
    }

    protected abstract Task<IDownloadTraceInfo> DoTraceDownloadStartedAsync(IRestoreTraceInfo restoreTraceInfo, BackupTypeEnum backupType, DateTime backupAt, string uniqueStorageId, StorageLocationInfo locationInfo, string path, long size, int fileCount, DateTime startedAt, CancellationToken cancellationToken);

    public async Task TraceDownloadFinishedAsync(IDownloadTraceInfo downloadTraceInfo, DateTime finishedAt, bool? isSuccess, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureDownloadNotFinished(downloadTraceInfo);

        // With false, every still-open file is finished as failed before the download itself.
        if (isSuccess == false)
        {
            foreach (var file in downloadTraceInfo.Files)
            {
                if (!JobRunTracerUtils.IsFinished(file))
                {
                    await TraceDownloadFileFinishedAsync(file, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        else
        {
            // Null becomes what IsAllFilesFinishedSuccessfully gives, and each file is then
            // checked against that value rather than closed.
            isSuccess ??= JobRunTracerUtils.IsAllFilesFinishedSuccessfully(downloadTraceInfo);

            foreach (var file in downloadTraceInfo.Files)
            {
                JobRunTracerUtils.EnsureFinished(file, isSuccess.Value);
            }
        }

        await DoTraceDownloadFinishedAsync(downloadTraceInfo, finishedAt, isSuccess.Value, cancellationToken).ConfigureAwait(false);
    }

    protected abstract Task DoTraceDownloadFinishedAsync(IDownloadTraceInfo downloadTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    public Task TraceDecompressionStartedAsync(IDownloadTraceInfo downloadTraceInfo, ArchiveEngineEnum archiveEngine, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // Decompression needs the download finished (checked with true), no earlier decompression,
        // and no restore point yet for this download, which fixes the order download,
        // decompression, restore point.
        JobRunTracerUtils.EnsureDownloadFinished(downloadTraceInfo, true);
        JobRunTracerUtils.EnsureDecompressionNotStarted(downloadTraceInfo);
        JobRunTracerUtils.EnsureRestorePointNotStarted(downloadTraceInfo);

        return DoTraceDecompressionStartedAsync(downloadTraceInfo, archiveEngine, startedAt, cancellationToken);
    }

    protected abstract Task DoTraceDecompressionStartedAsync(IDownloadTraceInfo downloadTraceInfo, ArchiveEngineEnum archiveEngine, DateTime startedAt, CancellationToken cancellationToken);

    public Task TraceDecompressionFinishedAsync(IDownloadTraceInfo downloadTraceInfo, long size, int fileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        // Only the start-and-finish order is checked; the success flag and the size and count
        // figures are passed through as given.
        JobRunTracerUtils.EnsureDecompressionStarted(downloadTraceInfo);
        JobRunTracerUtils.EnsureDecompressionNotFinished(downloadTraceInfo);

        return DoTraceDecompressionFinishedAsync(downloadTraceInfo, size, fileCount, finishedAt, isSuccess, cancellationToken);
    }

    protected abstract Task DoTraceDecompressionFinishedAsync(IDownloadTraceInfo downloadTraceInfo, long size, int fileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    public Task<IDownloadFileTraceInfo> TraceDownloadFileStartedAsync(IDownloadTraceInfo downloadTraceInfo, string relativePath, string nativeId, long size, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureDownloadNotFinished(downloadTraceInfo);

        // Paths are compared with ==, an ordinal, case-sensitive match: "a.bak" and "A.bak" count
        // as different files, while a second "a.bak" throws DevException.
        if (downloadTraceInfo.Files.Any(p => p.RelativePath == relativePath))
        {
            throw new DevException("Object backup file download already exists.");
        }

        return DoTraceDownloadFileStartedAsync(downloadTraceInfo, relativePath, nativeId, size, startedAt, cancellationToken);
    }

    protected abstract Task<IDownloadFileTraceInfo> DoTraceDownloadFileStartedAsync(IDownloadTraceInfo downloadTraceInfo, string relativePath, string? nativeId, long size, DateTime startedAt, CancellationToken cancellationToken);

    public Task TraceDownloadFileFinishedAsync(IDownloadFileTraceInfo downloadFileTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(downloadFileTraceInfo);

        return DoTraceDownloadFileFinishedAsync(downloadFileTraceInfo, finishedAt, isSuccess, cancellationToken);
    }

    protected abstract Task DoTraceDownloadFileFinishedAsync(IDownloadFileTraceInfo downloadFileTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    public Task<IRestorePointTraceInfo> TraceRestorePointStartedAsync(IDownloadTraceInfo downloadTraceInfo, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // A restore point needs the operation and its restore stage still open, its download's
        // download and decompression finished (checked with true), and no point already started
        // for that download.
        JobRunTracerUtils.EnsureNotFinished(downloadTraceInfo.Restore);
        JobRunTracerUtils.EnsureRestoreNotFinished(downloadTraceInfo.Restore);
        JobRunTracerUtils.EnsureDownloadAndDecompressionFinished(downloadTraceInfo, true);
        JobRunTracerUtils.EnsureRestorePointNotStarted(downloadTraceInfo);

        return DoTraceRestorePointStartedAsync(downloadTraceInfo, startedAt, cancellationToken);
    }

    protected abstract Task<IRestorePointTraceInfo> DoTraceRestorePointStartedAsync(IDownloadTraceInfo downloadTraceInfo, DateTime startedAt, CancellationToken cancellationToken);

    public Task TraceRestorePointFinishedAsync(IRestorePointTraceInfo restorePointTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(restorePointTraceInfo);

        // The given result is recorded as is; the download behind the point is not revisited.
        return DoTraceRestorePointFinishedAsync(restorePointTraceInfo, finishedAt, isSuccess, cancellationToken);
    }

    protected abstract Task DoTraceRestorePointFinishedAsync(IRestorePointTraceInfo restorePointTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    public Task<IRestoreEventHandlerTraceInfo> TraceEventHandlerStartedAsync(IRestoreTraceInfo restoreTraceInfo, JobRunEventTypeEnum eventType, EventHandlerTypeEnum eventHandlerType, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // Only event types for which IsRestoreOperationEvent holds are accepted; anything else
        // throws DevException before any state check.
        if (!eventType.IsRestoreOperationEvent())
        {
            throw new DevException($"Uncompatible event type \"{eventType}\".");
        }

        JobRunTracerUtils.EnsureNotFinished(restoreTraceInfo);

        switch (eventType)
        {
            case JobRunEventTypeEnum.BeforeRestoreStarted:
                // A before-restore handler must start before any restore point of the operation.
                JobRunTracerUtils.EnsureRestorePointsNotStarted(restoreTraceInfo);
                break;

            case JobRunEventTypeEnum.AfterRestoreFinished:
                // An after-restore handler needs all downloads finished and, if restoring began,
                // the restore stage finished. Other restore-operation event types get no check
                // beyond the operation being open.
                JobRunTracerUtils.EnsureDownloadsFinished(restoreTraceInfo);
                if (restoreTraceInfo.RestorePoints.Any())
                {
                    JobRunTracerUtils.EnsureRestoreFinished(restoreTraceInfo, false);
                }
                break;
        }

        return DoTraceEventHandlerStartedAsync(restoreTraceInfo, eventType, eventHandlerType, startedAt, cancellationToken);
    }

    protected abstract Task<IRestoreEventHandlerTraceInfo> DoTraceEventHandlerStartedAsync(IRestoreTraceInfo restoreTraceInfo, JobRunEventTypeEnum eventType, EventHandlerTypeEnum eventHandlerType, DateTime startedAt, CancellationToken cancellationToken);

    public Task TraceEventHandlerFinishedAsync(IRestoreEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(eventHandlerTraceInfo);

        return DoTraceEventHandlerFinishedAsync(eventHandlerTraceInfo, finishedAt, isSuccess, cancellationToken);
    }

    protected abstract Task DoTraceEventHandlerFinishedAsync(IRestoreEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    protected override void EnsureJobComleted(IJobRunTraceInfo jobRunTraceInfo)
    {
        // A job run that is not a restore job run is rejected with ArgumentException; the same
        // cast guards the two overrides below.
        var jobRun = jobRunTraceInfo as IRestoreJobRunTraceInfo ?? throw new ArgumentException($"Expected {typeof(IRestoreJobRunTraceInfo)}", nameof(jobRunTraceInfo));
        JobRunTracerUtils.EnsureAllFinished(jobRun);
    }

    protected override async Task FinishAllUpcompletedAsFailedAsync(IJobRunTraceInfo jobRunTraceInfo, DateTime finishedAt, CancellationToken cancellationToken)
    {
        // The base class's clean-up runs first; restore operations are then closed as failed only
        // if the job run is still unfinished, each through the bottom-up failure path of
        // TraceRestoreOperationFinishedAsync.
        await base.FinishAllUpcompletedAsFailedAsync(jobRunTraceInfo, finishedAt, cancellationToken).ConfigureAwait(false);

        if (!JobRunTracerUtils.IsFinished(jobRunTraceInfo))
        {
            var jobRun = jobRunTraceInfo as IRestoreJobRunTraceInfo ?? throw new ArgumentException($"Expected {typeof(IRestoreJobRunTraceInfo)}", nameof(jobRunTraceInfo));

            foreach (var restore in jobRun.Restores)
            {
                if (!JobRunTracerUtils.IsFinished(restore))
                {
                    await TraceRestoreOperationFinishedAsync(restore, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }

    protected override bool IsJobCompletedSuccessfully(IJobRunTraceInfo jobRunTraceInfo)
    {
        var jobRun = jobRunTraceInfo as IRestoreJobRunTraceInfo ?? throw new ArgumentException($"Expected {typeof(IRestoreJobRunTraceInfo)}", nameof(jobRunTraceInfo));

        // Success of the whole job is whatever IsAllFinishedSuccessfully gives for the restore job
        // run.
        return JobRunTracerUtils.IsAllFinishedSuccessfully(jobRun);
    }
}
