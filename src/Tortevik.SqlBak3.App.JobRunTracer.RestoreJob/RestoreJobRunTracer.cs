/*
 * Keeps a restore job's trace entirely in memory, as a tree of objects built by the hooks of
 * AbstractRestoreJobRunTracer. Each Started hook casts its parent to one of the concrete nested
 * types below and creates a child whose constructor appends itself to that parent's list. Each
 * Finished hook casts back the same way and fills in end time and outcome fields. The run holds
 * restores; a restore holds downloads, restore points and event handlers; a download holds its
 * files. Apart from loading, which is unsupported, every hook returns an already completed task,
 * and none reads its cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Storage;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.Common.Notification;
using Microsoft.Extensions.DependencyInjection;


namespace Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;


internal class RestoreJobRunTracer: AbstractRestoreJobRunTracer
{
    public RestoreJobRunTracer(ILogger<RestoreJobRunTracer> logger) : base(logger)
    {
    }


    /// <summary>
    /// The tracer has no fields and keeps no store of runs, so loading by id is not offered. The
    /// NotSupportedException is thrown synchronously rather than returned as a faulted task.
    /// </summary>
    protected override Task<IRestoreJobRunTraceInfo> DoLoadRestoreJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken)
    {
        throw new NotSupportedException();
    }


    /// <summary>
    /// Creates the root of the tree: the ids go to the constructor and the start values come from
    /// the initializer. The new run starts with an empty Restores list.
    /// </summary>
    protected override Task<IRestoreJobRunTraceInfo> DoTraceRestoreJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken)
    {
        IRestoreJobRunTraceInfo result = new RestoreJobRunTraceInfo(jobId, jobRunId)
        {
            StartedAt = startedAt,
            StartMode = startMode,
        };
        return Task.FromResult(result);
    }

    /// <summary>
    /// This overrides the base hook directly, so it accepts any IJobRunTraceInfo. Anything not
    /// created by DoTraceRestoreJobRunStartedAsync, including null, fails the cast and raises
    /// ArgumentException.
    /// </summary>
    protected override Task DoTraceJobRunFinishedAsync(IJobRunTraceInfo jobRunTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        var jobRun = (jobRunTraceInfo as RestoreJobRunTraceInfo) ?? throw new ArgumentException($"Expected {typeof(RestoreJobRunTraceInfo)}.", nameof(jobRunTraceInfo));
        jobRun.FinishedAt = finishedAt;
        jobRun.IsSuccess = isSuccess;
        return Task.CompletedTask;
    }


    /// <summary>
    /// Constructing RestoreTraceInfo with the run appends it to jobRun.Restores, so the entry is
    /// already reachable from the run before it is returned. uniqueTargetId is stored as TargetId.
    /// </summary>
    protected override Task<IRestoreTraceInfo> DoTraceRestoreOperationStartedAsync(IRestoreJobRunTraceInfo jobRunTraceInfo, string uniqueTargetId, SourceObjectKindEnum objectKind, string sourceObjectName, string targetObjectName, bool isVerifyOnly, DateTime startedAt, CancellationToken cancellationToken)
    {
        var jobRun = (jobRunTraceInfo as RestoreJobRunTraceInfo) ?? throw new ArgumentException($"Expected {typeof(RestoreJobRunTraceInfo)}.", nameof(jobRunTraceInfo));
        IRestoreTraceInfo result = new RestoreTraceInfo(jobRun)
        {
            TargetId = uniqueTargetId,
            ObjectKind = objectKind,
            SourceObjectName = sourceObjectName,
            TargetObjectName = targetObjectName,
            IsVerifyOnly = isVerifyOnly,
            StartedAt = startedAt,
        };
        return Task.FromResult(result);
    }

    /// <summary>
    /// Closes the restore operation as a whole, recording its end time and outcome in FinishedAt
    /// and IsSuccess; compare DoTraceRestoreFinishedAsync below.
    /// </summary>
    protected override Task DoTraceRestoreOperationFinishedAsync(IRestoreTraceInfo restoreTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        var restore = (restoreTraceInfo as RestoreTraceInfo) ?? throw new ArgumentException($"Expected {typeof(RestoreTraceInfo)}.", nameof(restoreTraceInfo));
        restore.FinishedAt = finishedAt;
        restore.IsSuccess = isSuccess;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Records only IsRestoreSuccess, with no timestamp. A restore therefore carries two
    /// independent outcomes, IsSuccess for the operation and IsRestoreSuccess for the restore step,
    /// and either can be set while the other is still null or differs.
    /// </summary>
    protected override Task DoTraceRestoreFinishedAsync(IRestoreTraceInfo restoreTraceInfo, bool isSuccess, CancellationToken cancellationToken)
    {
        var restore = (restoreTraceInfo as RestoreTraceInfo) ?? throw new ArgumentException($"Expected {typeof(RestoreTraceInfo)}.", nameof(restoreTraceInfo));
        restore.IsRestoreSuccess = isSuccess;
        return Task.CompletedTask;
    }


    /// <summary>
    /// The download registers itself in restore.Downloads from its constructor. size and fileCount
    /// become DownloadSize and DownloadFileCount, the figures known when the download begins; the
    /// decompressed figures are recorded separately later.
    /// </summary>
    protected override Task<IDownloadTraceInfo> DoTraceDownloadStartedAsync(IRestoreTraceInfo restoreTraceInfo, BackupTypeEnum backupType, DateTime backupAt, string uniqueStorageId, StorageLocationInfo locationInfo, string path, long size, int fileCount, DateTime startedAt, CancellationToken cancellationToken)
    {
        var restore = (restoreTraceInfo as RestoreTraceInfo) ?? throw new ArgumentException($"Expected {typeof(RestoreTraceInfo)}.", nameof(restoreTraceInfo));
        IDownloadTraceInfo result = new DownloadTraceInfo(restore)
        {
            BackupType = backupType,
            BackupAt = backupAt,
            StorageId = uniqueStorageId,
            Path = path,
            LocationInfo = locationInfo,
            DownloadSize = size,
            DownloadFileCount = fileCount,
            DownloadStartedAt = startedAt,
        };
        return Task.FromResult(result);
    }

    /// <summary>
    /// Sets only the download-phase fields. The decompression fields on the same object stay null
    /// until the decompression hooks run.
    /// </summary>
    protected override Task DoTraceDownloadFinishedAsync(IDownloadTraceInfo downloadTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        var download = (downloadTraceInfo as DownloadTraceInfo) ?? throw new ArgumentException($"Expected {typeof(DownloadTraceInfo)}.", nameof(downloadTraceInfo));
        download.DownloadFinishedAt = finishedAt;
        download.IsDownloadSuccess = isSuccess;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Each file is appended to download.Files in the order its start is traced. nativeId may be
    /// null and is stored as given.
    /// </summary>
    protected override Task<IDownloadFileTraceInfo> DoTraceDownloadFileStartedAsync(IDownloadTraceInfo downloadTraceInfo, string relativePath, string? nativeId, long size, DateTime startedAt, CancellationToken cancellationToken)
    {
        var download = (downloadTraceInfo as DownloadTraceInfo) ?? throw new ArgumentException($"Expected {typeof(DownloadTraceInfo)}.", nameof(downloadTraceInfo));
        IDownloadFileTraceInfo result = new DownloadFileTraceInfo(download)
        {
            RelativePath = relativePath,
            NativeId = nativeId,
            Size = size,
            StartedAt = startedAt,
        };
        return Task.FromResult(result);
    }

    protected override Task DoTraceDownloadFileFinishedAsync(IDownloadFileTraceInfo downloadFileTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        var downloadFile = (downloadFileTraceInfo as DownloadFileTraceInfo) ?? throw new ArgumentException($"Expected {typeof(DownloadFileTraceInfo)}.", nameof(downloadFileTraceInfo));
        downloadFile.FinishedAt = finishedAt;
        downloadFile.IsSuccess = isSuccess;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Decompression is tracked on the download object itself rather than as a child entry. This
    /// hook sets the engine and start time, and DoTraceDecompressionFinishedAsync fills in the
    /// rest.
    /// </summary>
    protected override Task DoTraceDecompressionStartedAsync(IDownloadTraceInfo downloadTraceInfo, ArchiveEngineEnum archiveEngine, DateTime startedAt, CancellationToken cancellationToken)
    {
        var download = (downloadTraceInfo as DownloadTraceInfo) ?? throw new ArgumentException($"Expected {typeof(DownloadTraceInfo)}.", nameof(downloadTraceInfo));
        download.DecompressionStartedAt = startedAt;
        download.ArchiveEngine = archiveEngine;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Here size and fileCount describe the decompressed output; they are stored apart from
    /// DownloadSize and DownloadFileCount, so both sets of figures stay available.
    /// </summary>
    protected override Task DoTraceDecompressionFinishedAsync(IDownloadTraceInfo downloadTraceInfo, long size, int fileCount, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        var download = (downloadTraceInfo as DownloadTraceInfo) ?? throw new ArgumentException($"Expected {typeof(DownloadTraceInfo)}.", nameof(downloadTraceInfo));
        download.DecompressedSize = size;
        download.DecompressionFinishedAt = finishedAt;
        download.DecompressedFileCount = fileCount;
        download.IsDecompressionSuccess = isSuccess;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The restore point keeps a reference to the download it came from but is listed on that
    /// download's restore, as its constructor shows.
    /// </summary>
    protected override Task<IRestorePointTraceInfo> DoTraceRestorePointStartedAsync(IDownloadTraceInfo downloadTraceInfo, DateTime startedAt, CancellationToken cancellationToken)
    {
        var download = (downloadTraceInfo as DownloadTraceInfo) ?? throw new ArgumentException($"Expected {typeof(DownloadTraceInfo)}.", nameof(downloadTraceInfo));
        IRestorePointTraceInfo result = new RestorePointTraceInfo(download)
        {
            StartedAt = startedAt,
        };
        return Task.FromResult(result);
    }

    /// <summary>
    /// Only the end time and outcome change here; the link to the download is fixed at creation.
    /// </summary>
    protected override Task DoTraceRestorePointFinishedAsync(IRestorePointTraceInfo restorePointTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        var restorePoint = (restorePointTraceInfo as RestorePointTraceInfo) ?? throw new ArgumentException($"Expected {typeof(RestorePointTraceInfo)}.", nameof(restorePointTraceInfo));
        restorePoint.FinishedAt = finishedAt;
        restorePoint.IsSuccess = isSuccess;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Event handlers hang off the restore, not off the run or a download; the new entry is
    /// appended to restore.EventHandlers.
    /// </summary>
    protected override Task<IRestoreEventHandlerTraceInfo> DoTraceEventHandlerStartedAsync(IRestoreTraceInfo restoreTraceInfo, JobRunEventTypeEnum eventType, EventHandlerTypeEnum eventHandlerType, DateTime startedAt, CancellationToken cancellationToken)
    {
        var restore = (restoreTraceInfo as RestoreTraceInfo) ?? throw new ArgumentException($"Expected {typeof(RestoreTraceInfo)}.", nameof(restoreTraceInfo));
        IRestoreEventHandlerTraceInfo result = new RestoreEventHandlerTraceInfo(restore)
        {
            EventType = eventType,
            EventHandlerType = eventHandlerType,
            StartedAt = startedAt,
        };
        return Task.FromResult(result);
    }

    protected override Task DoTraceEventHandlerFinishedAsync(IRestoreEventHandlerTraceInfo eventHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        var eventHandler = (eventHandlerTraceInfo as RestoreEventHandlerTraceInfo) ?? throw new ArgumentException($"Expected {typeof(RestoreEventHandlerTraceInfo)}.", nameof(eventHandlerTraceInfo));
        eventHandler.FinishedAt = finishedAt;
        eventHandler.IsSuccess = isSuccess;
        return Task.CompletedTask;
    }


    #region RestoreJobRunTraceInfo
    /// <summary>
    /// Run-level trace that adds the list of restores to the JobRunTraceInfo base. The list starts
    /// empty and grows only through RestoreTraceInfo constructors.
    /// </summary>
    internal class RestoreJobRunTraceInfo: JobRunTraceInfo, IRestoreJobRunTraceInfo
    {
        public RestoreJobRunTraceInfo(string jobId, string jobRunId): base(jobId, jobRunId)
        {
            Restores = new();
        }


        /// <summary>
        /// IEnumerable&lt;T&gt; is covariant, so the internal List&lt;RestoreTraceInfo&gt; is
        /// handed out as IEnumerable&lt;IRestoreTraceInfo&gt; by reference. Readers through the
        /// interface see restores added later.
        /// </summary>
        IEnumerable<IRestoreTraceInfo> IRestoreJobRunTraceInfo.Restores => Restores;


        internal List<RestoreTraceInfo> Restores { get; }
    }
    #endregion

    #region RestoreTraceInfo implementation
    internal class RestoreTraceInfo: AbstractTraceInfo, IRestoreTraceInfo
    {
        /// <summary>
        /// All three lists are created before the object registers itself with the run. The object
        /// initializer runs only after the constructor, so the run lists this restore before
        /// TargetId and the other required properties are set.
        /// </summary>
        public RestoreTraceInfo(RestoreJobRunTraceInfo jobRun)
        {
            Downloads = new();
            RestorePoints = new();
            EventHandlers = new();
            JobRun = jobRun;
            jobRun.Restores.Add(this);
        }


        IRestoreJobRunTraceInfo IRestoreTraceInfo.JobRun => JobRun;
        IEnumerable<IDownloadTraceInfo> IRestoreTraceInfo.Downloads => Downloads;
        IEnumerable<IRestorePointTraceInfo> IRestoreTraceInfo.RestorePoints => RestorePoints;
        IEnumerable<IRestoreEventHandlerTraceInfo> IRestoreTraceInfo.EventHandlers => EventHandlers;


        public required string TargetId { get; init; }
        public required SourceObjectKindEnum ObjectKind { get; init; }
        public required string SourceObjectName { get; init; }
        public required string TargetObjectName { get; init; }
        public required bool IsVerifyOnly { get; init; }
        /// <summary>
        /// The only outcome field in this file with a public setter; the tracer writes it from
        /// DoTraceRestoreFinishedAsync.
        /// </summary>
        public bool? IsRestoreSuccess { get; set; }


        internal RestoreJobRunTraceInfo JobRun { get; }
        /// <summary>
        /// Filled only by the constructors of the child types, each of which appends itself here.
        /// </summary>
        internal List<DownloadTraceInfo> Downloads { get; }
        internal List<RestorePointTraceInfo> RestorePoints { get; }
        internal List<RestoreEventHandlerTraceInfo> EventHandlers { get; }
    }
    #endregion

    #region DownloadTraceInfo implementation
    /// <summary>
    /// Unlike the other nested types, this one does not derive from AbstractTraceInfo. It carries
    /// its own fields for two phases, download then decompression. Only the download start is
    /// required; every later field is nullable until its hook runs.
    /// </summary>
    internal class DownloadTraceInfo: IDownloadTraceInfo
    {
        public DownloadTraceInfo(RestoreTraceInfo restore)
        {
            Files = new();
            Restore = restore;
            restore.Downloads.Add(this);
        }


        IRestoreTraceInfo IDownloadTraceInfo.Restore => Restore;
        IEnumerable<IDownloadFileTraceInfo> IDownloadTraceInfo.Files => Files;
        string IHasTraceId.TraceId => string.Empty;


        public required BackupTypeEnum BackupType { get; init; }
        public required DateTime BackupAt { get; init; }
        public required string StorageId { get; init; }
        public required string Path { get; init; }
        public required StorageLocationInfo LocationInfo { get; init; }
        public required long DownloadSize { get; init; }
        public required int DownloadFileCount { get; init; }
        public required DateTime DownloadStartedAt { get; init; }
        public DateTime? DownloadFinishedAt { get; internal set; }
        public bool? IsDownloadSuccess { get; internal set; }
        public ArchiveEngineEnum? ArchiveEngine { get; internal set; }
        public DateTime? DecompressionStartedAt { get; internal set; }
        public DateTime? DecompressionFinishedAt { get; internal set; }
        public long? DecompressedSize { get; internal set; }
        public int? DecompressedFileCount { get; internal set; }
        public bool? IsDecompressionSuccess { get; internal set; }


        internal RestoreTraceInfo Restore { get; }
        /// <summary>
        /// Files are added by DownloadFileTraceInfo constructors; restore points never go here.
        /// </summary>
        internal List<DownloadFileTraceInfo> Files { get; }
    }
    #endregion

    #region DownloadFileTraceInfo implementation
    /// <summary>
    /// One file of a download. Its start, finish and success fields come from AbstractTraceInfo and
    /// are set by the tracer's file hooks.
    /// </summary>
    internal class DownloadFileTraceInfo: AbstractTraceInfo, IDownloadFileTraceInfo
    {
        public DownloadFileTraceInfo(DownloadTraceInfo download)
        {
            Download = download;
            download.Files.Add(this);
        }


        IDownloadTraceInfo IDownloadFileTraceInfo.Download => Download;


        public required string RelativePath { get; init; }
        /// <summary>
        /// Optional, unlike the other properties here, so it may stay null.
        /// </summary>
        public string? NativeId { get; init; }
        public required long Size { get; init; }


        internal DownloadTraceInfo Download { get; }
    }
    #endregion

    #region RestoreEventHandlerTraceInfo implementation
    internal class RestoreEventHandlerTraceInfo: Tortevik.SqlBak3.App.JobRunTracer.EventHandler.AbstractEventHandlerTraceInfo, IRestoreEventHandlerTraceInfo
    {
        /// <summary>
        /// Registers with the restore as soon as it is built, so the handler is listed before its
        /// initializer sets the event type and start time.
        /// </summary>
        public RestoreEventHandlerTraceInfo(RestoreTraceInfo restore)
        {
            Restore = restore;
            restore.EventHandlers.Add(this);
        }


        IRestoreTraceInfo IRestoreEventHandlerTraceInfo.Restore => Restore;


        internal RestoreTraceInfo Restore { get; }
    }
    #endregion

    #region RestorePointTraceInfo implementation
    /// <summary>
    /// Take a restore R with downloads D1 and D2: a point started from D2 is appended to
    /// R.RestorePoints with Download set to D2. D2 itself gets no list entry, so finding the points
    /// for one download means filtering the restore's list by Download.
    /// </summary>
    internal class RestorePointTraceInfo: AbstractTraceInfo, IRestorePointTraceInfo
    {
        public RestorePointTraceInfo(DownloadTraceInfo download)
        {
            Download = download;
            download.Restore.RestorePoints.Add(this);
        }


        IDownloadTraceInfo IRestorePointTraceInfo.Download => Download;


        internal DownloadTraceInfo Download { get; }
    }
    #endregion
}
