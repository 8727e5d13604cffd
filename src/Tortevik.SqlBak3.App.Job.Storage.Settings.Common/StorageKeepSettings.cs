/*
 * Keep settings holding an optional duration and an optional amount; either may be null.
 */
using Tortevik.SqlBak3.App.Job.Common.BackupJob;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Common
{
    public class StorageKeepSettings : IStorageKeepSettings
    {
        public TimeSpan? Duration { get; init; }
        public int? Amount { get; init; }
    }
}
