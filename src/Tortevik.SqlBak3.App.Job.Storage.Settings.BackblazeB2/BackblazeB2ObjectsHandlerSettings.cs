/*
 * Flattens Backblaze B2 job settings into one mutable object for the storage handler. Both public
 * constructors chain to the protected one, which copies the credentials, the bucket and the path
 * from the common settings. Each public constructor then fills the thread counts and the checksum
 * flag from its own job type. [SetsRequiredMembers] lets callers build it from a constructor
 * alone, because the protected constructor assigns every required property.
 */
using System.Diagnostics.CodeAnalysis;
using static Tortevik.SqlBak3.App.Storage.BackblazeB2.BackblazeB2ObjectsHandler;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.BackblazeB2
{
    internal class BackblazeB2ObjectsHandlerSettings: IStorageSettings
    {
        [SetsRequiredMembers]
        protected BackblazeB2ObjectsHandlerSettings(BackblazeB2CommonSettings commonSettings, string? pathOverride = null)
        {
            AccessKeyId = commonSettings.AccessKeyId;
            AccessKey = commonSettings.AccessKey;
            BucketName = commonSettings.BucketName;

            // A non-null override replaces the stored path; null keeps commonSettings.Path.
            Path = pathOverride ?? commonSettings.Path;
        }
        
        [SetsRequiredMembers]
        public BackblazeB2ObjectsHandlerSettings(BackupJobBackblazeB2Settings settings, string? pathOverride = null)
            : this(settings.CommonSettings, pathOverride)
        {
            // Backup settings carry no download count, so it is fixed at 1.
            DownloadThreadsCount = 1;
            UploadThreadsCount = settings.UploadThreadsCount;
            ValidateFileChecksum = settings.ValidateFileChecksum;
        }

        [SetsRequiredMembers]
        public BackblazeB2ObjectsHandlerSettings(RestoreJobBackblazeB2Settings settings, string? pathOverride = null)
            : this(settings.CommonSettings, pathOverride)
        {
            DownloadThreadsCount = settings.DownloadThreadsCount;
            // Restore settings carry no upload count, so it is fixed at 1.
            UploadThreadsCount = 1;
            ValidateFileChecksum = settings.ValidateFileChecksum;
        }

        public required string AccessKeyId { get; set; }
        public required string AccessKey { get; set; }
        public required string BucketName { get; set; }
        public int UploadThreadsCount { get; set; }
        public int DownloadThreadsCount { get; set; }
        public required string Path { get; set; }
        public bool ValidateFileChecksum { get; set; }
    }
}
