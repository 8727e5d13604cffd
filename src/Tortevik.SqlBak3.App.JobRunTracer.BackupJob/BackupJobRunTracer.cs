/*
 * Keeps an in-memory tree of trace records for one backup job run: the run holds backup
 * operations, and each operation holds its uploads (each with its uploaded files) and its event
 * handlers. Each Started method builds a child record whose constructor appends it to its parent's
 * list, so the parent record must exist first and the child is reachable from it at once. Each
 * Finished or info method casts the interface it receives back to the nested concrete type and
 * sets fields on that object. Every override completes synchronously and returns an
 * already-finished task, and loading a past run by id is not supported.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Storage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

/// <summary>
/// Implements each tracing step by creating or updating the nested record objects below; the logger
/// is only handed to the base class, and none of these overrides write to it.
/// </summary>
internal sealed class BackupJobRunTracer : AbstractBackupJobRunTracer
{
    public BackupJobRunTracer(ILogger<BackupJobRunTracer> logger) : base(logger)
    {
    }

    /// <summary>
    /// Always throws NotSupportedException, so a run can only be traced through the record returned
    /// by DoTraceBackupJobRunStartedAsync, never reloaded by jobRunId.
    /// </summary>
    protected override Task<IBackupJobRunTraceInfo> DoLoadBackupJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken)
    {
        throw new NotSupportedException();
    }

    protected override Task<IBackupJobRunTraceInfo> DoTraceBackupJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken)
    {
        // Creates the root of the tree with an empty Backups list; FinishedAt and IsSuccess are
        // left for DoTraceJobRunFinishedAsync to fill in.
        IBackupJobRunTraceInfo traceInfo = new BackupJobRunTraceInfo(jobId, jobRunId) { StartedAt = startedAt, StartMode = startMode };

        // Task.FromResult wraps the already-built record, so the caller gets a completed task and
        // the cancellation token is never consulted.
        return Task.FromResult(traceInfo);
    }

    protected override Task DoTraceJobRunFinishedAsync(IJobRunTraceInfo jobRunTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        // The parameter is typed as the general IJobRunTraceInfo, but only records created by this
        // class carry the fields to update; any other implementation, including one from another
        // tracer, is rejected with ArgumentException naming the parameter.
        if (jobRunTraceInfo is not BackupJobRunTraceInfo theJobRunTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupJobRunTraceInfo)}.", nameof(jobRunTraceInfo));
        }

        // Mutates the shared record in place; calling this twice keeps the second timestamp and
        // outcome.
        theJobRunTraceInfo.FinishedAt = finishedAt;
        theJobRunTraceInfo.IsSuccess = isSuccess;

        return Task.CompletedTask;
    }

    protected override Task<IBackupTraceInfo> DoTraceBackupOperationStartedAsync(IBackupJobRunTraceInfo jobRunTraceInfo, string uniqueSourceId, string objectName, BackupTypeEnum backupType, DateTime startedAt, CancellationToken cancellationToken)
    {
        // The job run must be a BackupJobRunTraceInfo from DoTraceBackupJobRunStartedAsync,
        // because the BackupTraceInfo constructor needs its concrete Backups list.
        if (jobRunTraceInfo is not BackupJobRunTraceInfo theJobRunTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupJobRunTraceInfo)}.", nameof(jobRunTraceInfo));
        }

        // The BackupTraceInfo constructor appends the new record to theJobRunTraceInfo.Backups, so
        // starting operations for two objects in one run leaves Backups with two entries in start
        // order. Only the requested type is stored here; the type actually performed comes later
        // from DoTraceBackupStartedAsync.
        IBackupTraceInfo traceInfo = new BackupTraceInfo(theJobRunTraceInfo) { SourceId = uniqueSourceId, ObjectName = objectName, RequestedBackupType = backupType, StartedAt = startedAt };

        return Task.FromResult(traceInfo);
    }

    protected override Task DoTraceBackupOperationFinishedAsync(IBackupTraceInfo backupTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        if (backupTraceInfo is not BackupTraceInfo theBackupTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupTraceInfo)}.", nameof(backupTraceInfo));
        }

        // These are the ITraceInfo fields for the operation as a whole, kept apart from
        // IsBackupSuccess and IsCompressionSuccess, which record single steps.
        theBackupTraceInfo.FinishedAt = finishedAt;
        theBackupTraceInfo.IsSuccess = isSuccess;

        return Task.CompletedTask;
    }

    protected override Task DoTraceBackupStartedAsync(IBackupTraceInfo backupTraceInfo, BackupTypeEnum backupType, BackupSpecificInfo backupSpecificInfo, DateTime startedAt, CancellationToken cancellationToken)
    {
        if (backupTraceInfo is not BackupTraceInfo theBackupTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupTraceInfo)}.", nameof(backupTraceInfo));
        }

        // BackupType records the type actually started next to RequestedBackupType from operation
        // start, so the two values can be compared.
        theBackupTraceInfo.BackupType = backupType;
        theBackupTraceInfo.BackupSpecificInfo = backupSpecificInfo;
        theBackupTraceInfo.BackupStartedAt = startedAt;

        return Task.CompletedTask;
    }

    protected override Task DoTraceBackupSpecificInfoAsync(IBackupTraceInfo backupTraceInfo, BackupSpecificInfo backupSpecificInfo, CancellationToken cancellationToken)
    {
        if (backupTraceInfo is not BackupTraceInfo theBackupTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupTraceInfo)}.", nameof(backupTraceInfo));
        }

        // Replaces whatever BackupSpecificInfo was stored by DoTraceBackupStartedAsync or an
        // earlier call; the last value wins.
        theBackupTraceInfo.BackupSpecificInfo = backupSpecificInfo;

        return Task.CompletedTask;
    }

    protected override Task DoTraceBackupFinishedAsync(IBackupTraceInfo backupTraceInfo, long backupSize, int backupFileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        if (backupTraceInfo is not BackupTraceInfo theBackupTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupTraceInfo)}.", nameof(backupTraceInfo));
        }

        // Size and file count stay unset on the record until this runs, so a null BackupSize means
        // the backup step was not traced as finished, not a zero-byte result.
        theBackupTraceInfo.BackupSize = backupSize;
        theBackupTraceInfo.BackupFileCount = backupFileCount;
        theBackupTraceInfo.BackupFinishedAt = finishedAt;
        theBackupTraceInfo.IsBackupSuccess = isSuccess;

        return Task.CompletedTask;
    }

    protected override Task DoTraceBackupCompressionStartedAsync(IBackupTraceInfo backupTraceInfo, ArchiveEngineEnum archiveEngine, ArchiveFormatEnum archiveFormat, string archivePassword, DateTime startedAt, CancellationToken cancellationToken)
    {
        if (backupTraceInfo is not BackupTraceInfo theBackupTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupTraceInfo)}.", nameof(backupTraceInfo));
        }

        // Archive settings are copied onto the backup record exactly as given, next to the
        // compression start time.
        theBackupTraceInfo.ArchiveEngine = archiveEngine;
        theBackupTraceInfo.ArchiveFormat = archiveFormat;
        theBackupTraceInfo.ArchivePassword = archivePassword;
        theBackupTraceInfo.CompressionStartedAt = startedAt;

        return Task.CompletedTask;
    }

    protected override Task DoTraceBackupCompressionFinishedAsync(IBackupTraceInfo backupTraceInfo, long archiveSize, int archiveFileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        if (backupTraceInfo is not BackupTraceInfo theBackupTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupTraceInfo)}.", nameof(backupTraceInfo));
        }

        // Mirrors DoTraceBackupFinishedAsync for the compression step; ArchiveSize and
        // ArchiveFileCount are separate fields, so a 10 GB backup compressed to 2 GB keeps both
        // numbers.
        theBackupTraceInfo.ArchiveSize = archiveSize;
        theBackupTraceInfo.ArchiveFileCount = archiveFileCount;
        theBackupTraceInfo.CompressionFinishedAt = finishedAt;
        theBackupTraceInfo.IsCompressionSuccess = isSuccess;

        return Task.CompletedTask;
    }

    protected override Task<IUploadTraceInfo> DoTraceUploadStartedAsync(IBackupTraceInfo backupTraceInfo, string uniqueStorageId, StorageLocationInfo locationInfo, string path, DateTime startedAt, CancellationToken cancellationToken)
    {
        if (backupTraceInfo is not BackupTraceInfo theBackupTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupTraceInfo)}.", nameof(backupTraceInfo));
        }

        // The UploadTraceInfo constructor adds the new record to theBackupTraceInfo.Uploads; two
        // upload starts for one backup give two upload records under it, each with its own
        // StorageId and Path.
        IUploadTraceInfo traceInfo = new UploadTraceInfo(theBackupTraceInfo) { StorageId = uniqueStorageId, Path = path, StartedAt = startedAt, LocationInfo = locationInfo };

        return Task.FromResult(traceInfo);
    }

    protected override Task DoTraceUploadFinishedAsync(IUploadTraceInfo uploadTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        if (uploadTraceInfo is not UploadTraceInfo theUploadTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(UploadTraceInfo)}.", nameof(uploadTraceInfo));
        }

        // Only the upload record is closed here; its file records keep whatever state
        // DoTraceUploadFileFinishedAsync gave them.
        theUploadTraceInfo.FinishedAt = finishedAt;
        theUploadTraceInfo.IsSuccess = isSuccess;

        return Task.CompletedTask;
    }

    protected override Task<IUploadFileTraceInfo> DoTraceUploadFileStartedAsync(IUploadTraceInfo uploadTraceInfo, string relativePath, long size, DateTime startedAt, CancellationToken cancellationToken)
    {
        if (uploadTraceInfo is not UploadTraceInfo theUploadTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(UploadTraceInfo)}.", nameof(uploadTraceInfo));
        }

        // The UploadFileTraceInfo constructor registers the file under the upload; Size is the
        // value passed at start, and NativeId stays null until the file finishes.
        IUploadFileTraceInfo traceInfo = new UploadFileTraceInfo(theUploadTraceInfo) { RelativePath = relativePath, Size = size, StartedAt = startedAt };

        return Task.FromResult(traceInfo);
    }

    protected override Task DoTraceUploadFileFinishedAsync(IUploadFileTraceInfo uploadFileTraceInfo, string nativeId, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        if (uploadFileTraceInfo is not UploadFileTraceInfo theUploadFileTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(UploadFileTraceInfo)}.", nameof(uploadFileTraceInfo));
        }

        // NativeId is stored as given, also when isSuccess is false.
        theUploadFileTraceInfo.NativeId = nativeId;
        theUploadFileTraceInfo.FinishedAt = finishedAt;
        theUploadFileTraceInfo.IsSuccess = isSuccess;

        return Task.CompletedTask;
    }

    protected override Task<IBackupEventHandlerTraceInfo> DoTraceEventHandlerStartedAsync(IBackupTraceInfo backupTraceInfo, JobRunEventTypeEnum eventType, EventHandlerTypeEnum eventHandlerType, DateTime startedAt, CancellationToken cancellationToken)
    {
        if (backupTraceInfo is not BackupTraceInfo theBackupTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupTraceInfo)}.", nameof(backupTraceInfo));
        }

        // These event handlers hang under a single backup operation, not under the job run; the
        // constructor adds the record to theBackupTraceInfo.EventHandlers.
        IBackupEventHandlerTraceInfo traceInfo = new BackupEventHandlerTraceInfo(theBackupTraceInfo) { EventType = eventType, EventHandlerType = eventHandlerType, StartedAt = startedAt };

        return Task.FromResult(traceInfo);
    }

    protected override Task DoTraceEventHandlerFinishedAsync(IBackupEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        if (eventHandlerTraceInfo is not BackupEventHandlerTraceInfo theEventHandlerTraceInfo)
        {
            throw new ArgumentException($"Expected {typeof(BackupEventHandlerTraceInfo)}.", nameof(eventHandlerTraceInfo));
        }

        theEventHandlerTraceInfo.FinishedAt = finishedAt;
        theEventHandlerTraceInfo.IsSuccess = isSuccess;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Root record of a run; Backups is the concrete list the child constructors append to, while
    /// the interface exposes the same list as IEnumerable&lt;IBackupTraceInfo&gt;.
    /// </summary>
    internal class BackupJobRunTraceInfo : JobRunTraceInfo, IBackupJobRunTraceInfo
    {
        public BackupJobRunTraceInfo(string jobId, string jobRunId) : base(jobId, jobRunId)
        {
            // Must be created here, before any BackupTraceInfo is built, because each one adds
            // itself to this list in its constructor.
            Backups = [];
        }

        internal List<BackupTraceInfo> Backups { get; }

        IEnumerable<IBackupTraceInfo> IBackupJobRunTraceInfo.Backups => Backups;
    }

    internal class BackupTraceInfo : AbstractTraceInfo, IBackupTraceInfo
    {
        /// <summary>
        /// Links to the parent and appends itself to jobRun.Backups during construction, so the
        /// record is already in the parent's list before the object initializer sets SourceId,
        /// ObjectName and the other required properties.
        /// </summary>
        public BackupTraceInfo(BackupJobRunTraceInfo jobRun)
        {
            // Both child lists are created before this record can be reached through its parent,
            // so enumerating Uploads or EventHandlers never meets null.
            Uploads = [];
            EventHandlers = [];

            JobRun = jobRun;
            jobRun.Backups.Add(this);
        }

        internal BackupJobRunTraceInfo JobRun { get; }

        public required string SourceId { get; init; }

        public required string ObjectName { get; init; }

        public required BackupTypeEnum RequestedBackupType { get; init; }

        /// <summary>
        /// The nullable step fields stay null until the matching tracer method sets them; the
        /// internal setters keep updates inside this assembly.
        /// </summary>
        public BackupTypeEnum? BackupType { get; internal set; }

        public DateTime? BackupStartedAt { get; internal set; }

        public DateTime? BackupFinishedAt { get; internal set; }

        public DateTime? CompressionStartedAt { get; internal set; }

        public DateTime? CompressionFinishedAt { get; internal set; }

        public long? BackupSize { get; internal set; }

        public int? BackupFileCount { get; internal set; }

        public BackupSpecificInfo? BackupSpecificInfo { get; internal set; }

        public long? ArchiveSize { get; internal set; }

        public int? ArchiveFileCount { get; internal set; }

        public bool? IsBackupSuccess { get; internal set; }

        public bool? IsCompressionSuccess { get; internal set; }

        public ArchiveEngineEnum? ArchiveEngine { get; internal set; }

        public ArchiveFormatEnum? ArchiveFormat { get; internal set; }

        public string? ArchivePassword { get; internal set; }

        /// <summary>
        /// Appended to by the UploadTraceInfo and BackupEventHandlerTraceInfo constructors
        /// respectively; the explicit interface members below expose the same lists as IEnumerable.
        /// </summary>
        internal List<UploadTraceInfo> Uploads { get; }

        internal List<BackupEventHandlerTraceInfo> EventHandlers { get; }

        IBackupJobRunTraceInfo IBackupTraceInfo.JobRun => JobRun;

        IEnumerable<IUploadTraceInfo> IBackupTraceInfo.Uploads => Uploads;

        IEnumerable<IBackupEventHandlerTraceInfo> IBackupTraceInfo.EventHandlers => EventHandlers;
    }

    internal class UploadTraceInfo : AbstractTraceInfo, IUploadTraceInfo
    {
        /// <summary>
        /// Same pattern as BackupTraceInfo: Files is created first, then the record joins
        /// backup.Uploads.
        /// </summary>
        public UploadTraceInfo(BackupTraceInfo backup)
        {
            Files = [];

            Backup = backup;
            backup.Uploads.Add(this);
        }

        internal BackupTraceInfo Backup { get; }

        public required string StorageId { get; init; }

        public required string Path { get; internal set; }

        public required StorageLocationInfo LocationInfo { get; init; }

        internal List<UploadFileTraceInfo> Files { get; }

        IBackupTraceInfo IUploadTraceInfo.Backup => Backup;

        IEnumerable<IUploadFileTraceInfo> IUploadTraceInfo.Files => Files;
    }

    internal class UploadFileTraceInfo : AbstractTraceInfo, IUploadFileTraceInfo
    {
        /// <summary>
        /// Has no child list, so it only stores its parent and joins upload.Files.
        /// </summary>
        public UploadFileTraceInfo(UploadTraceInfo upload)
        {
            Upload = upload;
            upload.Files.Add(this);
        }

        internal UploadTraceInfo Upload { get; }

        public required string RelativePath { get; init; }

        public string? NativeId { get; internal set; }

        public required long Size { get; init; }

        IUploadTraceInfo IUploadFileTraceInfo.Upload => Upload;
    }

    /// <summary>
    /// Derives from the shared event-handler base and adds only the link to its backup operation,
    /// joining backup.EventHandlers on construction.
    /// </summary>
    internal class BackupEventHandlerTraceInfo : EventHandler.AbstractEventHandlerTraceInfo, IBackupEventHandlerTraceInfo
    {
        public BackupEventHandlerTraceInfo(BackupTraceInfo backup)
        {
            Backup = backup;
            backup.EventHandlers.Add(this);
        }

        internal BackupTraceInfo Backup { get; }

        IBackupTraceInfo IBackupEventHandlerTraceInfo.Backup => Backup;
    }
}
