/*
 * Base types for a restore job's storage settings. The non-generic class fixes the storage type
 * through its constructor and requires the backup kinds. The generic subclass adds the typed
 * common settings and derives both DefaultName and GetCommonSettings from them, so a concrete
 * restore settings class only has to name its storage type.
 */
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Job.Common.Storage;
using Tortevik.SqlBak3.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Common
{
    public abstract class AbstractRestoreJobStorageSettings
        : AbstractJobStorageSettings, IRestoreJobStorageSettings
    {
        protected AbstractRestoreJobStorageSettings(StorageTypeEnum storageType)
            : base(storageType) { }

        public abstract AbstractStorageCommonSettings GetCommonSettings();

        /// <summary>
        /// What backup kinds (Auto, Manual etc.) this storage supports. Required.
        /// </summary>
        public required IEnumerable<BackupKindEnum> BackupKinds { get; init; }
    }

    public abstract class AbstractRestoreJobStorageSettings<TStorageCommonSettings>
        : AbstractRestoreJobStorageSettings
        where TStorageCommonSettings : AbstractStorageCommonSettings
    {
        protected AbstractRestoreJobStorageSettings(StorageTypeEnum storageType) : base(storageType) { }

        public required TStorageCommonSettings CommonSettings { get; init; }

        /// <summary>
        /// The default name comes from the common settings; for B2, for example, it is the bucket
        /// name.
        /// </summary>
        protected override string DefaultName => CommonSettings.GetDefaultName();

        public override AbstractStorageCommonSettings GetCommonSettings()
            => CommonSettings;
    }
}
