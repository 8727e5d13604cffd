/*
 * Read view of one backup operation's trace: its source and requested type, then nullable timings,
 * sizes, outcomes and archive settings for the backup and compression steps, each null until that
 * step is traced, plus its uploads and event handlers.
 */
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;
using System;
using System.Collections.Generic;

namespace Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

public interface IBackupTraceInfo : ITraceInfo
{
    IBackupJobRunTraceInfo JobRun { get; }

    String SourceId { get; }

    String ObjectName { get; }

    BackupTypeEnum RequestedBackupType { get; }

    /// <summary>
    /// Type actually performed, set when the backup step starts.
    /// </summary>
    BackupTypeEnum? BackupType { get; }

    DateTime? BackupStartedAt { get; }

    DateTime? BackupFinishedAt { get; }

    BackupSpecificInfo? BackupSpecificInfo { get; }

    DateTime? CompressionStartedAt { get; }

    DateTime? CompressionFinishedAt { get; }

    Int64? BackupSize { get; }

    Int32? BackupFileCount { get; }

    Int64? ArchiveSize { get; }

    Int32? ArchiveFileCount { get; }

    Boolean? IsBackupSuccess { get; }

    Boolean? IsCompressionSuccess { get; }

    ArchiveEngineEnum? ArchiveEngine { get; }

    ArchiveFormatEnum? ArchiveFormat { get; }

    String? ArchivePassword { get; }

    IEnumerable<IUploadTraceInfo> Uploads { get; }

    IEnumerable<IBackupEventHandlerTraceInfo> EventHandlers { get; }
}
