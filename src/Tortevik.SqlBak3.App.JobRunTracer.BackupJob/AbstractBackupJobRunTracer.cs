/*
 * Enforces the order of a backup job run's tracing steps and hands the actual recording to
 * subclasses. Each public Trace* method first runs JobRunTracerUtils checks or its own checks on
 * the trace objects it gets, throws DevException when a step repeats or comes out of order, and
 * only then calls the matching protected abstract Do* method. A backup operation moves through a
 * backup step, a compression step that is checked only if it was started, uploads with their
 * files, and event handlers. The failure paths close every still-open child trace as failed before
 * recording the parent, so failing a job run or an operation cascades down the tree. The overrides
 * of base members cast IJobRunTraceInfo to IBackupJobRunTraceInfo and throw ArgumentException for
 * any other kind.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Jobs.Ext;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.SqlBak3.Common.Storage;
using System;
using System.Runtime;

namespace Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

/// <summary>
/// Backup job run tracer base.
/// </summary>
public abstract class AbstractBackupJobRunTracer(ILogger logger) : AbstractJobRunTracer(logger), IBackupJobRunTracer
{
    /// <inheritdoc cref="IBackupJobRunTracer.LoadBackupJobRunTraceInfoAsync(string, CancellationToken)"/>
    public Task<IBackupJobRunTraceInfo> LoadBackupJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken = default) =>
        DoLoadBackupJobRunTraceInfoAsync(jobRunId, cancellationToken);

    /// <inheritdoc cref="DoLoadBackupJobRunTraceInfoAsync(string, CancellationToken)"/>
    protected abstract Task<IBackupJobRunTraceInfo> DoLoadBackupJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken);

    /// <inheritdoc cref="AbstractJobRunTracer.DoLoadJobRunTraceInfoAsync(string, CancellationToken)"/>
    protected override async Task<IJobRunTraceInfo> DoLoadJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken)
    {
        // Awaiting here turns Task<IBackupJobRunTraceInfo> into the Task<IJobRunTraceInfo> the
        // base class expects, because Task<T> is not covariant; a load through the base API thus
        // ends in the backup-specific loader.
        return await DoLoadBackupJobRunTraceInfoAsync(jobRunId, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IBackupJobRunTracer.TraceBackupJobRunStartedAsync(string, string, DateTime, JobStartModeEnum, CancellationToken)"/>
    public Task<IBackupJobRunTraceInfo> TraceBackupJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken = default) =>
        DoTraceBackupJobRunStartedAsync(jobId, jobRunId, startedAt, startMode, cancellationToken);

    /// <inheritdoc cref="DoTraceBackupJobRunStartedAsync(string, string, DateTime, JobStartModeEnum, CancellationToken)"/>
    protected abstract Task<IBackupJobRunTraceInfo> DoTraceBackupJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken);

    /// <inheritdoc cref="AbstractJobRunTracer.DoTraceJobRunStartedAsync(string, string, DateTime, JobStartModeEnum, CancellationToken)"/>
    protected override async Task<IJobRunTraceInfo> DoTraceJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken)
    {
        // Same bridge as the load override: a start through the base API is routed to the
        // backup-specific start, and the await upcasts the result.
        return await DoTraceBackupJobRunStartedAsync(jobId, jobRunId, startedAt, startMode, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IBackupJobRunTracer.TraceBackupOperationStartedAsync(IBackupJobRunTraceInfo, string, string, BackupTypeEnum, DateTime, CancellationToken)"/>
    public Task<IBackupTraceInfo> TraceBackupOperationStartedAsync(IBackupJobRunTraceInfo jobRunTraceInfo, string uniqueSourceId, string objectName, BackupTypeEnum backupType, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // An operation can only be added to a job run that passes the not-finished check; the run
        // trace and the source and object identifiers go unchanged to the subclass.
        JobRunTracerUtils.EnsureNotFinished(jobRunTraceInfo);

        return DoTraceBackupOperationStartedAsync(jobRunTraceInfo, uniqueSourceId, objectName, backupType, startedAt, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceBackupOperationStartedAsync(IBackupJobRunTraceInfo, string, string, BackupTypeEnum, DateTime, CancellationToken)"/>
    protected abstract Task<IBackupTraceInfo> DoTraceBackupOperationStartedAsync(IBackupJobRunTraceInfo jobRunTraceInfo, string uniqueSourceId, string objectName, BackupTypeEnum backupType, DateTime startedAt, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceBackupOperationFinishedAsync(IBackupTraceInfo, DateTime, bool?, CancellationToken)"/>
    public async Task TraceBackupOperationFinishedAsync(IBackupTraceInfo backupTraceInfo, DateTime finishedAt, bool? isSuccess, CancellationToken cancellationToken = default)
    {
        // A finished operation cannot be finished a second time, whether the caller passes true,
        // false or null.
        JobRunTracerUtils.EnsureNotFinished(backupTraceInfo);

        // Explicit failure: whatever stage is still open is closed as failed here, so a caller can
        // abort an operation at any point without closing its children first.
        if (isSuccess == false)
        {
            // At most one of the three stage branches runs. Example: backup finished, compression
            // started but not finished, so only compression is closed as failed with size 0 and
            // file count 0 and uploads are not visited; TraceUploadStartedAsync calls
            // EnsureBackupAndCompressionFinished before it creates any upload.
            if (JobRunTracerUtils.IsBackupStarted(backupTraceInfo))
            {
                if (!JobRunTracerUtils.IsBackupFinished(backupTraceInfo))
                {
                    // The backup step is still running, so it is recorded as failed with size 0
                    // and file count 0; compression and uploads are skipped because
                    // TraceBackupCompressionStartedAsync and TraceUploadStartedAsync both require
                    // a finished backup.
                    await TraceBackupFinishedAsync(backupTraceInfo, 0, 0, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
                else if (JobRunTracerUtils.IsCompressionStarted(backupTraceInfo) && !JobRunTracerUtils.IsCompressionFinished(backupTraceInfo))
                {
                    await TraceBackupCompressionFinishedAsync(backupTraceInfo, 0, 0, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Backup and compression are settled, so each upload still open is finished as
                    // failed, which through TraceUploadFinishedAsync also fails that upload's open
                    // files.
                    foreach (var upload in backupTraceInfo.Uploads)
                    {
                        if (!JobRunTracerUtils.IsFinished(upload))
                        {
                            await TraceUploadFinishedAsync(upload, finishedAt, false, cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
            }

            // Event handlers are closed even when the backup never started, because a
            // BeforeBackupStarted handler is required to begin before the backup step.
            foreach (var eventHandler in backupTraceInfo.EventHandlers)
            {
                if (!JobRunTracerUtils.IsFinished(eventHandler))
                {
                    await TraceEventHandlerFinishedAsync(eventHandler, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        else
        {
            // Success or null closes nothing automatically; with null the outcome is taken from
            // IsAllFinishedSuccessfully over this operation's traces.
            if (!isSuccess.HasValue)
            {
                isSuccess = JobRunTracerUtils.IsAllFinishedSuccessfully(backupTraceInfo);
            }

            // These checks receive the resolved outcome and run before anything is recorded;
            // unlike the failure branch they finish no child trace themselves, so the caller must
            // have closed the stages, uploads and handlers already.
            JobRunTracerUtils.EnsureBackupAndCompressionFinished(backupTraceInfo, isSuccess.Value);
            JobRunTracerUtils.EnsureUploadsFinished(backupTraceInfo, isSuccess.Value);
            JobRunTracerUtils.EnsureEventHandlersFinished(backupTraceInfo, isSuccess.Value);
        }

        // isSuccess always has a value here: false from the failure branch, otherwise the caller's
        // value or the one derived above.
        await DoTraceBackupOperationFinishedAsync(backupTraceInfo, finishedAt, isSuccess.Value, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="DoTraceBackupOperationFinishedAsync(IBackupTraceInfo, DateTime, bool, CancellationToken)"/>
    protected abstract Task DoTraceBackupOperationFinishedAsync(IBackupTraceInfo backupTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceBackupStartedAsync(IBackupTraceInfo, BackupTypeEnum, BackupSpecificInfo, DateTime, CancellationToken)"/>
    public Task TraceBackupStartedAsync(IBackupTraceInfo backupTraceInfo, BackupTypeEnum backupType, BackupSpecificInfo backupSpecificInfo, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // The backup step of this operation must not have started yet; this check runs before the
        // type comparison.
        JobRunTracerUtils.EnsureBackupNotStarted(backupTraceInfo);

        // The actual backup type may differ from the requested one, but both must give the same
        // GetObjectKind and GetSourceType results; a mismatch throws DevException before anything
        // is recorded.
        if (backupTraceInfo.RequestedBackupType.GetObjectKind() != backupType.GetObjectKind() ||
            backupTraceInfo.RequestedBackupType.GetSourceType() != backupType.GetSourceType())
        {
            throw new DevException($"Backup type \"{backupType}\" not compatible with \"{backupTraceInfo.RequestedBackupType}\".");
        }

        // Searches every backup of the whole job run, not just this operation: the start is
        // refused when any of them has the same SourceId, the same ObjectName and this backupType,
        // so one object is backed up at most once per type within a run.
        var duplicateBackup = backupTraceInfo.JobRun.Backups
            .Where(p => p.SourceId == backupTraceInfo.SourceId)
            .Where(p => p.ObjectName == backupTraceInfo.ObjectName)
            .Where(p => p.BackupType == backupType)
            .Any(p => p.BackupType == backupType);

        if (duplicateBackup)
        {
            throw new DevException("Object backup already started.");
        }

        return DoTraceBackupStartedAsync(backupTraceInfo, backupType, backupSpecificInfo, startedAt, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceBackupStartedAsync(IBackupTraceInfo, BackupTypeEnum, BackupSpecificInfo, DateTime, CancellationToken)"/>
    protected abstract Task DoTraceBackupStartedAsync(IBackupTraceInfo backupTraceInfo, BackupTypeEnum backupType, BackupSpecificInfo backupSpecificInfo, DateTime startedAt, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceBackupSpecificInfoAsync(IBackupTraceInfo, BackupSpecificInfo, CancellationToken)"/>
    public Task TraceBackupSpecificInfoAsync(IBackupTraceInfo backupTraceInfo, BackupSpecificInfo backupSpecificInfo, CancellationToken cancellationToken = default)
    {
        // Specific info can only be attached while the backup step is running, after
        // TraceBackupStartedAsync and before TraceBackupFinishedAsync.
        JobRunTracerUtils.EnsureBackupStarted(backupTraceInfo);
        JobRunTracerUtils.EnsureBackupNotFinished(backupTraceInfo);

        return DoTraceBackupSpecificInfoAsync(backupTraceInfo, backupSpecificInfo, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceBackupSpecificInfoAsync(IBackupTraceInfo, BackupSpecificInfo, CancellationToken)"/>
    protected abstract Task DoTraceBackupSpecificInfoAsync(IBackupTraceInfo backupTraceInfo, BackupSpecificInfo backupSpecificInfo, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceBackupFinishedAsync(IBackupTraceInfo, long, int, DateTime, bool, CancellationToken)"/>
    public Task TraceBackupFinishedAsync(IBackupTraceInfo backupTraceInfo, long backupSize, int backupFileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        // Only the not-finished state is checked, not that the backup started; the failure path in
        // TraceBackupOperationFinishedAsync checks IsBackupStarted itself before calling this.
        JobRunTracerUtils.EnsureBackupNotFinished(backupTraceInfo);

        return DoTraceBackupFinishedAsync(backupTraceInfo, backupSize, backupFileCount, finishedAt, isSuccess, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceBackupFinishedAsync(IBackupTraceInfo, long, int, DateTime, bool, CancellationToken)"/>
    protected abstract Task DoTraceBackupFinishedAsync(IBackupTraceInfo backupTraceInfo, long backupSize, int backupFileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceBackupCompressionStartedAsync(IBackupTraceInfo, ArchiveEngineEnum, ArchiveFormatEnum, string, DateTime, CancellationToken)"/>
    public Task TraceBackupCompressionStartedAsync(IBackupTraceInfo backupTraceInfo, ArchiveEngineEnum archiveEngine, ArchiveFormatEnum archiveFormat, string archivePassword, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // Compression sits between backup and uploads: the operation must be open, the backup
        // finished, compression not yet started and no upload started. EnsureBackupFinished gets
        // true here, while the event-handler checks pass false.
        JobRunTracerUtils.EnsureNotFinished(backupTraceInfo);
        JobRunTracerUtils.EnsureBackupFinished(backupTraceInfo, true);
        JobRunTracerUtils.EnsureCompressionNotStarted(backupTraceInfo);

        JobRunTracerUtils.EnsureUploadsNotStarted(backupTraceInfo);

        return DoTraceBackupCompressionStartedAsync(backupTraceInfo, archiveEngine, archiveFormat, archivePassword, startedAt, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceBackupCompressionStartedAsync(IBackupTraceInfo, ArchiveEngineEnum, ArchiveFormatEnum, string, DateTime, CancellationToken)"/>
    protected abstract Task DoTraceBackupCompressionStartedAsync(IBackupTraceInfo backupTraceInfo, ArchiveEngineEnum archiveEngine, ArchiveFormatEnum archiveFormat, string archivePassword, DateTime startedAt, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceBackupCompressionFinishedAsync(IBackupTraceInfo, long, int, DateTime, bool, CancellationToken)"/>
    public Task TraceBackupCompressionFinishedAsync(IBackupTraceInfo backupTraceInfo, long archiveSize, int archiveFileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        // Compression must have started and still be open; unlike the backup finish, both
        // conditions are checked here.
        JobRunTracerUtils.EnsureCompressionStarted(backupTraceInfo);
        JobRunTracerUtils.EnsureCompressionNotFinished(backupTraceInfo);

        return DoTraceBackupCompressionFinishedAsync(backupTraceInfo, archiveSize, archiveFileCount, finishedAt, isSuccess, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceBackupCompressionFinishedAsync(IBackupTraceInfo, long, int, DateTime, bool, CancellationToken)"/>
    protected abstract Task DoTraceBackupCompressionFinishedAsync(IBackupTraceInfo backupTraceInfo, long archiveSize, int archiveFileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceUploadStartedAsync(IBackupTraceInfo, string, StorageLocationInfo, string, DateTime, CancellationToken)"/>
    public Task<IUploadTraceInfo> TraceUploadStartedAsync(IBackupTraceInfo backupTraceInfo, string uniqueStorageId, StorageLocationInfo locationInfo, string path, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // An upload needs an open operation whose backup and compression pass
        // EnsureBackupAndCompressionFinished with true.
        JobRunTracerUtils.EnsureNotFinished(backupTraceInfo);
        JobRunTracerUtils.EnsureBackupAndCompressionFinished(backupTraceInfo, true);

        // Each storage ID can carry one upload per operation; a second start with the same
        // uniqueStorageId throws DevException instead of reaching the subclass.
        var existedUpload = backupTraceInfo.Uploads.Where(p=>p.StorageId == uniqueStorageId).Any();
        if (existedUpload)
        {
            throw new DevException("Object backup upload already started.");
        }

        return DoTraceUploadStartedAsync(backupTraceInfo, uniqueStorageId, locationInfo, path, startedAt, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceUploadStartedAsync(IBackupTraceInfo, string, StorageLocationInfo, string, DateTime, CancellationToken)"/>
    protected abstract Task<IUploadTraceInfo> DoTraceUploadStartedAsync(IBackupTraceInfo backupTraceInfo, string uniqueStorageId, StorageLocationInfo locationInfo, string path, DateTime startedAt, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceUploadFinishedAsync(IUploadTraceInfo, DateTime, bool?, CancellationToken)"/>
    public async Task TraceUploadFinishedAsync(IUploadTraceInfo uploadTraceInfo, DateTime finishedAt, bool? isSuccess = null, CancellationToken cancellationToken = default)
    {
        // Works like TraceBackupOperationFinishedAsync one level down: false fails every open
        // file, null derives the outcome from IsAllFinishedSuccessfully, true only checks.
        JobRunTracerUtils.EnsureNotFinished(uploadTraceInfo);

        if (isSuccess == false)
        {
            foreach (var file in uploadTraceInfo.Files)
            {
                if (!JobRunTracerUtils.IsFinished(file))
                {
                    // Open files are closed as failed with a null native ID and the upload's
                    // finish time.
                    await TraceUploadFileFinishedAsync(file, null, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        else
        {
            if (!isSuccess.HasValue)
            {
                isSuccess = JobRunTracerUtils.IsAllFinishedSuccessfully(uploadTraceInfo);
            }

            // Success or null closes nothing; each file is checked against the resolved outcome,
            // and an upload with no files passes straight to the subclass.
            foreach (var file in uploadTraceInfo.Files)
            {
                JobRunTracerUtils.EnsureFinished(file, isSuccess.Value);
            }
        }

        await DoTraceUploadFinishedAsync(uploadTraceInfo, finishedAt, isSuccess.Value, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IBackupJobRunTracer.TraceUploadFinishedAsync(IUploadTraceInfo, DateTime, bool?, CancellationToken)"/>
    protected abstract Task DoTraceUploadFinishedAsync(IUploadTraceInfo uploadTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceUploadFileStartedAsync(IUploadTraceInfo, string, long, DateTime, CancellationToken)"/>
    public Task<IUploadFileTraceInfo> TraceUploadFileStartedAsync(IUploadTraceInfo uploadTraceInfo, string relativePath, long size, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(uploadTraceInfo);

        // Relative paths are unique within one upload; the comparison is ordinal string equality,
        // so paths that differ only in letter case count as different files.
        var existed = uploadTraceInfo.Files.Where(p => p.RelativePath == relativePath).Any();
        if (existed)
        {
            throw new DevException("Object backup file upload already exists.");
        }

        return DoTraceUploadFileStartedAsync(uploadTraceInfo, relativePath, size, startedAt, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceUploadFileStartedAsync(IUploadTraceInfo, string, long, DateTime, CancellationToken)"/>
    protected abstract Task<IUploadFileTraceInfo> DoTraceUploadFileStartedAsync(IUploadTraceInfo uploadTraceInfo, string relativePath, long size, DateTime startedAt, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceUploadFileFinishedAsync(IUploadFileTraceInfo, string?, DateTime, bool, CancellationToken)"/>
    public Task TraceUploadFileFinishedAsync(IUploadFileTraceInfo uploadFileTraceInfo, string? nativeId, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        // Only the file trace itself must still be open; its upload's state is not checked here.
        JobRunTracerUtils.EnsureNotFinished(uploadFileTraceInfo);

        return DoTraceUploadFileFinishedAsync(uploadFileTraceInfo, nativeId, finishedAt, isSuccess, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceUploadFileFinishedAsync(IUploadFileTraceInfo, string?, DateTime, bool, CancellationToken)"/>
    protected abstract Task DoTraceUploadFileFinishedAsync(IUploadFileTraceInfo uploadFileTraceInfo, string? nativeId, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceEventHandlerStartedAsync(IBackupTraceInfo, JobRunEventTypeEnum, EventHandlerTypeEnum, DateTime, CancellationToken)"/>
    public Task<IBackupEventHandlerTraceInfo> TraceEventHandlerStartedAsync(IBackupTraceInfo backupTraceInfo, JobRunEventTypeEnum eventType, EventHandlerTypeEnum eventHandlerType, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // Only event types for which IsBackupOperationEvent returns true are accepted; any other
        // type throws DevException before any state check.
        if (!eventType.IsBackupOperationEvent())
        {
            throw new DevException($"Uncompatible event type \"{eventType}\".");
        }

        JobRunTracerUtils.EnsureNotFinished(backupTraceInfo);

        // Each case ties the handler to a stage of the operation; accepted event types without a
        // case here pass with only the checks above.
        switch (eventType)
        {
            case JobRunEventTypeEnum.BeforeBackupStarted:
                {
                    // A before-backup handler must start while the backup step has not yet begun.
                    JobRunTracerUtils.EnsureBackupNotStarted(backupTraceInfo);
                    break;
                }
            case JobRunEventTypeEnum.AfterBackupFinished:
                {
                    // The backup step may never have started, for example when the operation
                    // failed early; only a started backup has to be finished, and compression must
                    // not have begun.
                    if (JobRunTracerUtils.IsBackupStarted(backupTraceInfo))
                    {
                        JobRunTracerUtils.EnsureBackupFinished(backupTraceInfo, false);
                    }

                    JobRunTracerUtils.EnsureCompressionNotStarted(backupTraceInfo);

                    break;
                }
            case JobRunEventTypeEnum.AfterUploadsFinished:
                {
                    // Here the backup must be finished unconditionally, while compression and
                    // uploads are checked only if they were started, so an operation that skipped
                    // them still qualifies.
                    JobRunTracerUtils.EnsureBackupFinished(backupTraceInfo, false);

                    if (JobRunTracerUtils.IsCompressionStarted(backupTraceInfo))
                    {
                        JobRunTracerUtils.EnsureCompressionFinished(backupTraceInfo, false);
                    }

                    if (JobRunTracerUtils.IsUploadsStarted(backupTraceInfo))
                    {
                        JobRunTracerUtils.EnsureUploadsFinished(backupTraceInfo, false);
                    }

                    break;
                }
        }

        return DoTraceEventHandlerStartedAsync(backupTraceInfo, eventType, eventHandlerType, startedAt, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceEventHandlerStartedAsync(IBackupTraceInfo, JobRunEventTypeEnum, EventHandlerTypeEnum, DateTime, CancellationToken)"/>
    protected abstract Task<IBackupEventHandlerTraceInfo> DoTraceEventHandlerStartedAsync(IBackupTraceInfo backupTraceInfo, JobRunEventTypeEnum eventType, EventHandlerTypeEnum eventHandlerType, DateTime startedAt, CancellationToken cancellationToken);

    /// <inheritdoc cref="IBackupJobRunTracer.TraceEventHandlerFinishedAsync(IBackupEventHandlerTraceInfo, DateTime, bool, CancellationToken)"/>
    public Task TraceEventHandlerFinishedAsync(IBackupEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        // Only the handler's own state is checked; the failure path of
        // TraceBackupOperationFinishedAsync calls this for each handler still open.
        JobRunTracerUtils.EnsureNotFinished(eventHandlerTraceInfo);

        return DoTraceEventHandlerFinishedAsync(eventHandlerTraceInfo, finishedAt, isSuccess, cancellationToken);
    }

    /// <inheritdoc cref="DoTraceEventHandlerFinishedAsync(IBackupEventHandlerTraceInfo, DateTime, bool, CancellationToken)"/>
    protected abstract Task DoTraceEventHandlerFinishedAsync(IBackupEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);

    /// <inheritdoc cref="AbstractJobRunTracer.EnsureJobComleted(IJobRunTraceInfo)"/>
    protected override void EnsureJobComleted(IJobRunTraceInfo jobRunTraceInfo)
    {
        // A backup job run is checked for completion across its whole backup tree; any other kind
        // of trace info throws ArgumentException.
        var jobRun = jobRunTraceInfo as IBackupJobRunTraceInfo ?? throw new ArgumentException($"Expected {typeof(IBackupJobRunTraceInfo)}", nameof(jobRunTraceInfo));
        JobRunTracerUtils.EnsureAllFinished(jobRun);
    }

    /// <inheritdoc cref="AbstractJobRunTracer.FinishAllUpcompletedAsFailedAsync(IJobRunTraceInfo, DateTime, CancellationToken)"/>
    protected override async Task FinishAllUpcompletedAsFailedAsync(IJobRunTraceInfo jobRunTraceInfo, DateTime finishedAt, CancellationToken cancellationToken)
    {
        // The base pass runs first; if the job run is still open after it, each unfinished backup
        // operation is failed in turn.
        await base.FinishAllUpcompletedAsFailedAsync(jobRunTraceInfo, finishedAt, cancellationToken).ConfigureAwait(false);

        if (!JobRunTracerUtils.IsFinished(jobRunTraceInfo))
        {
            var jobRun = jobRunTraceInfo as IBackupJobRunTraceInfo ?? throw new ArgumentException($"Expected {typeof(IBackupJobRunTraceInfo)}", nameof(jobRunTraceInfo));

            foreach (var backup in jobRun.Backups)
            {
                if (!JobRunTracerUtils.IsFinished(backup))
                {
                    // Passing false takes the failure branch, so the operation's open backup,
                    // compression, uploads, files and event handlers are closed rather than
                    // checked.
                    await TraceBackupOperationFinishedAsync(backup, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }

    /// <inheritdoc cref="AbstractJobRunTracer.IsJobCompletedSuccessfully(IJobRunTraceInfo)"/>
    protected override bool IsJobCompletedSuccessfully(IJobRunTraceInfo jobRunTraceInfo)
    {
        // Success is judged by IsAllFinishedSuccessfully over the whole backup job run tree.
        var jobRun = jobRunTraceInfo as IBackupJobRunTraceInfo ?? throw new ArgumentException($"Expected {typeof(IBackupJobRunTraceInfo)}", nameof(jobRunTraceInfo));

        return JobRunTracerUtils.IsAllFinishedSuccessfully(jobRun);
    }
}
