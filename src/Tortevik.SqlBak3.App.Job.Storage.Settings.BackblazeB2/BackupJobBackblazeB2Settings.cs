using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.BackblazeB2
{
    public class BackupJobBackblazeB2Settings : AbstractBackupJobStorageSettings<BackblazeB2CommonSettings>
    {
        /// <summary>
        /// The parameterless constructor fixes the storage type, so every instance reports
        /// BackblazeB2 however it is built.
        /// </summary>
        public BackupJobBackblazeB2Settings()
            : base(StorageTypeEnum.BackblazeB2) { }

        /// <summary>
        /// Number of threads to upload objects.
        /// </summary>
        public int UploadThreadsCount { get; init; }

        /// <summary>
        /// Whether to verify the file on upload
        /// </summary>
        public bool ValidateFileChecksum { get; init; }
    }
}
