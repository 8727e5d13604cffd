/*
 * Read view of one upload of a backup to a storage location, with the file records that belong to
 * it.
 */
using Tortevik.SqlBak3.Common.Storage;
using System;
using System.Collections.Generic;

namespace Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

public interface IUploadTraceInfo : ITraceInfo
{
    IBackupTraceInfo Backup { get; }

    String StorageId { get; }

    String Path { get; }

    StorageLocationInfo LocationInfo { get; }

    IEnumerable<IUploadFileTraceInfo> Files { get; }
}
