/*
 * Lists the backups of one object and source that lie in a storage's root directory, and deletes
 * them file by file with a log line for each file. Listing filters by a name pattern built from
 * the escaped object name and the source id. It then parses each file name and keeps only files of
 * a requested type whose parsed object name and source id match exactly. The kept files are
 * grouped into one item per backup type and time. DeleteBackupAsync only accepts items made by
 * GetBackupsAsync, because it casts them to the private record.
 */
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Cleanup;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Runner;

/// <summary>
/// The backups of one object of one source in a storage, found by their file names: a backup is the files of one type and time.
/// </summary>
internal sealed class CleanupContext(IStorageObjectsHandler storage, string storageName, string objectName, string sourceId, IJobRunLogger jobRunLogger) : ICleanupContext
{
    /// <summary>
    /// Holds every file of one backup, so deleting the item deletes all of them.
    /// </summary>
    private sealed record BackupItem(DateTimeOffset BackupAt, BackupTypeEnum BackupType, StorageFile[] Files) : IBackupItem;

    public async Task<IEnumerable<IBackupItem>> GetBackupsAsync(IEnumerable<BackupTypeEnum> backupTypes, CancellationToken cancellationToken)
    {
        var types = backupTypes.ToArray();
        var escapedObjectName = storage.EscapeObjectName(objectName);
        var files = new List<(ObjectBackupFileInfo Info, StorageFile File)>();
        await foreach (var item in storage.EnumerateObjectsAsync(StorageObjectId.RootDirectory, $"{escapedObjectName}_{sourceId}_*.*", StorageObjectTypeEnum.File)
            .WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            // The storage pattern is only a coarse filter. Comparing the parsed object name and
            // source id again drops any file the wildcard let through that belongs to another
            // object or source.
            if (item is StorageFile file && ObjectBackupFileInfo.TryGetObjectBackupFileInfo(file.Name, types, out var info)
                && info.ObjectName == escapedObjectName && info.SourceId == sourceId)
            {
                files.Add((info, file));
            }
        }
        // Example: two files with the same type and time become one item with two files, and a
        // file of another time becomes its own item. ToArray builds the list once, before the
        // caller starts deleting.
        return files.GroupBy(p => (p.Info.BackupType, p.Info.BackupAt))
            .Select(p => new BackupItem(p.Key.BackupAt, p.Key.BackupType, p.Select(f => f.File).ToArray()))
            .ToArray();
    }

    public async Task DeleteBackupAsync(IBackupItem backupItem, CancellationToken cancellationToken)
    {
        // The cast throws for items not made by GetBackupsAsync. Files are deleted one at a time,
        // so an exception stops the loop: files already deleted stay deleted and the rest are
        // kept.
        foreach (var file in ((BackupItem)backupItem).Files)
        {
            await storage.DeleteFileAsync(file.ObjectId, cancellationToken).ConfigureAwait(false);
            await jobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "CleanupBackupDeletedI2", ("file-name", file.Name), ("storage-name", storageName), cancellationToken).ConfigureAwait(false);
        }
    }
}
