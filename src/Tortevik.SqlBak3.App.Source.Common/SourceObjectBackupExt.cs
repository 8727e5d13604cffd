/*
 * Extension helpers on a backup record: total the on-disk size of its files, and decide whether it
 * must be compressed.
 */
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.Source.Common;

public static class SourceObjectBackupExt
{
    public static long GetBackupSize(this SourceObjectBackup sourceObjectBackup, ILogger? logger)
    {
        try
        {
            // FileInfo.Length throws for a missing file; that is logged and rethrown.
            return sourceObjectBackup.BackupFiles.Select(filePath => new FileInfo(filePath)).Select(backupFile => backupFile.Length).Sum();
        }
        catch
        {
            logger?.LogWarning("Failed to get backup size for {0}.", sourceObjectBackup);
            throw;
        }
    }
    
    /// <summary>
    /// True for binary-log backups or any backup with two or more files; Skip(1).Any() checks this
    /// without counting all of them.
    /// </summary>
    public static bool AlwaysCompress(this SourceObjectBackup sourceObjectBackup)
        => sourceObjectBackup.BackupType == Tortevik.SqlBak3.Common.Backup.BackupTypeEnum.MySQL_BinaryLog || sourceObjectBackup.BackupFiles.Skip(1).Any();
}
