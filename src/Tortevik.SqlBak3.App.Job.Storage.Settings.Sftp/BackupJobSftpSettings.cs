using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Sftp
{
    public class BackupJobSftpSettings : AbstractBackupJobStorageSettings<SftpCommonSettings>
    {
        /// <summary>
        /// Storage type Sftp is fixed; connection and key options come from SftpCommonSettings.
        /// </summary>
        public BackupJobSftpSettings()
            : base(StorageTypeEnum.Sftp) { }

        /// <summary>
        /// Whether to verify the file on upload
        /// </summary>
        public bool ValidateFileChecksum { get; init; }
    }
}
