using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Ftp
{
    public class BackupJobFtpSettings : AbstractBackupJobStorageSettings<FtpCommonSettings>
    {
        /// <summary>
        /// Storage type Ftp is fixed; connection options live in FtpCommonSettings, shared with
        /// restore.
        /// </summary>
        public BackupJobFtpSettings()
            : base(StorageTypeEnum.Ftp) { }

        /// <summary>
        /// Whether to verify the file on upload
        /// </summary>
        public bool ValidateFileChecksum { get; init; }
    }
}
