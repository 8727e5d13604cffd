using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.BackblazeB2
{
    public class RestoreJobBackblazeB2Settings : AbstractRestoreJobStorageSettings<BackblazeB2CommonSettings>
    {
        /// <summary>
        /// The storage type is fixed here; only the thread count and checksum flag differ from the
        /// backup counterpart.
        /// </summary>
        public RestoreJobBackblazeB2Settings()
            : base(StorageTypeEnum.BackblazeB2) { }

        /// <summary>
        /// Number of threads to download objects.
        /// </summary>
        public int DownloadThreadsCount { get; init; }

        /// <summary>
        /// Whether to verify the file on upload
        /// </summary>
        public bool ValidateFileChecksum { get; init; }
    }
}
