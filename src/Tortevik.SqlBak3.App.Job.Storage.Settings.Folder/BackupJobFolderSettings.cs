/*
 * Folder storage settings for a backup job; the class adds nothing beyond the base and fixes the
 * storage type to Folder.
 */
using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Folder
{
    public class BackupJobFolderSettings : AbstractBackupJobStorageSettings<FolderCommonSettings>
    {
        public BackupJobFolderSettings()
            : base(StorageTypeEnum.Folder) { }
    }
}
