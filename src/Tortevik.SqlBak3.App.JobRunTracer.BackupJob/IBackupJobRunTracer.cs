/*
 * Declares the tracing steps for a backup job run on top of the generic job-run tracer. Starting a
 * run returns a job-run record; starting a backup operation, upload, uploaded file or event
 * handler returns a child record that the matching finish or info call takes back. So each finish
 * call needs the record that its own start produced, and children can only be started under a
 * record that already exists.
 */
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Storage;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

public interface IBackupJobRunTracer : IJobRunTracer
{
    /// <summary>
    /// The override in BackupJobRunTracer throws NotSupportedException for this step.
    /// </summary>
    Task<IBackupJobRunTraceInfo> LoadBackupJobRunTraceInfoAsync(String jobRunId, CancellationToken cancellationToken = default);

    Task<IBackupJobRunTraceInfo> TraceBackupJobRunStartedAsync(String jobId, String jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken = default);

    Task<IBackupTraceInfo> TraceBackupOperationStartedAsync(IBackupJobRunTraceInfo jobRunTraceInfo, String uniqueSourceId, String objectName, BackupTypeEnum backupType, DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceBackupOperationFinishedAsync(IBackupTraceInfo backupTraceInfo, DateTime finishedAt, Boolean? isSuccess, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records the backup type actually taken, which is kept apart from the type requested when the
    /// operation started.
    /// </summary>
    Task TraceBackupStartedAsync(IBackupTraceInfo backupTraceInfo, BackupTypeEnum backupType, BackupSpecificInfo backupSpecificInfo, DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceBackupSpecificInfoAsync(IBackupTraceInfo backupTraceInfo, BackupSpecificInfo backupSpecificInfo, CancellationToken cancellationToken = default);

    Task TraceBackupFinishedAsync(IBackupTraceInfo backupTraceInfo, Int64 backupSize, Int32 backupFileCount, DateTime finishedAt, Boolean isSuccess, CancellationToken cancellationToken = default);

    /// <summary>
    /// archivePassword may be null.
    /// </summary>
    Task TraceBackupCompressionStartedAsync(IBackupTraceInfo backupTraceInfo, ArchiveEngineEnum archiveEngine, ArchiveFormatEnum archiveFormat, String? archivePassword, DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceBackupCompressionFinishedAsync(IBackupTraceInfo backupTraceInfo, Int64 archiveSize, Int32 archiveFileCount, DateTime finishedAt, Boolean isSuccess, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the upload record that TraceUploadFileStartedAsync and TraceUploadFinishedAsync
    /// take; it belongs to the given backup operation.
    /// </summary>
    Task<IUploadTraceInfo> TraceUploadStartedAsync(IBackupTraceInfo backupTraceInfo, String uniqueStorageId, StorageLocationInfo locationInfo, String path, DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceUploadFinishedAsync(IUploadTraceInfo uploadTraceInfo, DateTime finishedAt, Boolean? isSuccess = default, CancellationToken cancellationToken = default);

    Task<IUploadFileTraceInfo> TraceUploadFileStartedAsync(IUploadTraceInfo uploadTraceInfo, String relativePath, Int64 size, DateTime startedAt, CancellationToken cancellationToken = default);

    Task TraceUploadFileFinishedAsync(IUploadFileTraceInfo uploadFileTraceInfo, String nativeId, DateTime finishedAt, Boolean isSuccess, CancellationToken cancellationToken = default);

    // Event Handler

    Task<IBackupEventHandlerTraceInfo> TraceEventHandlerStartedAsync(IBackupTraceInfo backupTraceInfo, JobRunEventTypeEnum eventType, EventHandlerTypeEnum eventHandlerType, DateTime startedAt, CancellationToken cancellationToken = default);

    /// <summary>
    /// Handlers traced through this interface sit under a backup operation, whereas IJobRunTracer's
    /// handler methods attach them to the job run.
    /// </summary>
    Task TraceEventHandlerFinishedAsync(IBackupEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt, Boolean isSuccess, CancellationToken cancellationToken = default);
}
