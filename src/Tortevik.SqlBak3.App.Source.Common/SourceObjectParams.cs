using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// What to back up, how, and where the source writes the backup files.
/// </summary>
public abstract class SourceObjectBackupParams(SourceObject sourceObject, BackupTypeEnum backupType)
{
    public SourceObject SourceObject { get; } = sourceObject;

    public BackupTypeEnum BackupType { get; } = backupType;

    /// <summary>
    /// Required for every backup. It may hold a path variable, which the source resolves before
    /// use.
    /// </summary>
    public required string BackupFolder { get; init; }
}

/// <summary>
/// The object to restore into and the downloaded backups to restore it from.
/// </summary>
public abstract class SourceObjectRestoreParams(string targetObjectName, IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups)
{
    public string TargetObjectName { get; } = targetObjectName;

    /// <summary>
    /// The restore orders backups by BackupAt, so the caller's order does not matter.
    /// </summary>
    public IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> Backups { get; } = backups.ToArrayIfNotArray();
}

/// <summary>
/// A backup with a tag of the job's own (for a restore: the trace of its download).
/// </summary>
public class SourceObjectBackup<T>(SourceObject sourceObject, BackupTypeEnum backupType, DateTimeOffset backupAt, IEnumerable<string> backupFiles, T tag)
    : SourceObjectBackup(sourceObject, backupType, backupAt, backupFiles)
{
    /// <summary>
    /// For a restore this may be null. The restore point is then not traced.
    /// </summary>
    public T Tag { get; } = tag;
}
