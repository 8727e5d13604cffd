/*
 * Read view of one uploaded file, linked to the upload containing it.
 */
using System;

namespace Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

public interface IUploadFileTraceInfo : ITraceInfo
{
    IUploadTraceInfo Upload { get; }

    String RelativePath { get; }

    String? NativeId { get; }

    Int64 Size { get; }
}
