/*
 * Read-only trace of one backup's download from a storage and its later decompression, tied to its
 * restore and to its downloaded files. JobRunTracerUtils treats a null IsDownloadSuccess or
 * IsDecompressionSuccess as that stage not yet finished, and a null DecompressionStartedAt as
 * decompression not yet started.
 */
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;

/// <summary>
/// The download of one backup from a storage, and its decompression.
/// </summary>
public interface IDownloadTraceInfo : IHasTraceId
{
    IRestoreTraceInfo Restore { get; }
    IEnumerable<IDownloadFileTraceInfo> Files { get; }
    BackupTypeEnum BackupType { get; }
    DateTime BackupAt { get; }
    string StorageId { get; }
    string Path { get; }
    StorageLocationInfo LocationInfo { get; }
    long DownloadSize { get; }
    int DownloadFileCount { get; }
    DateTime DownloadStartedAt { get; }
    DateTime? DownloadFinishedAt { get; }
    bool? IsDownloadSuccess { get; }
    ArchiveEngineEnum? ArchiveEngine { get; }
    DateTime? DecompressionStartedAt { get; }
    DateTime? DecompressionFinishedAt { get; }
    long? DecompressedSize { get; }
    int? DecompressedFileCount { get; }
    bool? IsDecompressionSuccess { get; }
}
