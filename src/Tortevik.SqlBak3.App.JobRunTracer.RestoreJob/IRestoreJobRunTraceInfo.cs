/*
 * Defines the trace records of a restore job run as a tree. The run holds restores, and each
 * restore holds downloads, restore points and event handlers. File traces and restore-point traces
 * each refer back to their download.
 */
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;

public interface IRestoreEventHandlerTraceInfo : IEventHandlerTraceInfo
{
    IRestoreTraceInfo Restore { get; }
}

/// <summary>
/// One file within a download, with its relative path, storage-side id and size.
/// </summary>
public interface IDownloadFileTraceInfo : ITraceInfo
{
    IDownloadTraceInfo Download { get; }
    string RelativePath { get; }
    string NativeId { get; }
    long Size { get; }
}

public interface IRestorePointTraceInfo : ITraceInfo
{
    IDownloadTraceInfo Download { get; }
}

public interface IRestoreTraceInfo : ITraceInfo
{
    IRestoreJobRunTraceInfo JobRun { get; }

    string TargetId { get; }
    SourceObjectKindEnum ObjectKind { get; }
    string SourceObjectName { get; }
    string TargetObjectName { get; }
    bool IsVerifyOnly { get; }

    /// <summary>
    /// Nullable, which matches the optional isSuccess taken by the tracer's restore finish calls.
    /// </summary>
    bool? IsRestoreSuccess { get; }

    IEnumerable<IDownloadTraceInfo> Downloads { get; }
    IEnumerable<IRestorePointTraceInfo> RestorePoints { get; }
    IEnumerable<IRestoreEventHandlerTraceInfo> EventHandlers { get; }
}

public interface IRestoreJobRunTraceInfo : IJobRunTraceInfo
{
    IEnumerable<IRestoreTraceInfo> Restores { get; }
}
