/*
 * Holds the Backblaze B2 key ID, key and bucket shared by backup and restore settings; the bucket
 * name doubles as the default name.
 */
using Tortevik.SqlBak3.App.Job.Storage.Settings.Common;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.BackblazeB2
{
    public class BackblazeB2CommonSettings : AbstractStorageCommonSettings
    {
        public required string AccessKeyId { get; init; }

        public required string AccessKey { get; init; }

        public required string BucketName { get; init; }
        
        internal override string GetDefaultName() => BucketName;
    }
}
