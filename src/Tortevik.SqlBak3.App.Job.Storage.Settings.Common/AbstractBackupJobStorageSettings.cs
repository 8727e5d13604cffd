using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Storage;
using Tortevik.SqlBak3.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Common
{
    /// <summary>
    /// Non-generic base, so backup storages of any type can be handled through one reference;
    /// KeepSettings may be null, while BackupKinds must be set.
    /// </summary>
    public abstract class AbstractBackupJobStorageSettings
        : AbstractJobStorageSettings, IBackupJobStorageSettings
    {
        protected AbstractBackupJobStorageSettings(StorageTypeEnum storageType)
            : base(storageType) { }

        /// <summary>
        /// The generic subclass returns its typed CommonSettings, so both refer to the same object.
        /// </summary>
        public abstract AbstractStorageCommonSettings GetCommonSettings();

        /// <summary>
        /// Whether this storage is used to upload emergency backups
        /// </summary>
        public bool IsEmergency { get; init; }

        /// <summary>
        /// Keep settings for different backup kinds supported by this storage
        /// </summary>
        public IDictionary<BackupKindEnum, IStorageKeepSettings>? KeepSettings { get; init; }

        /// <summary>
        /// What backup kinds (Auto, Manual etc.) this storage supports. Required.
        /// </summary>
        public required IEnumerable<BackupKindEnum> BackupKinds { get; init; }
    }

    public abstract class AbstractBackupJobStorageSettings<TStorageCommonSettings>
        : AbstractBackupJobStorageSettings
        where TStorageCommonSettings : AbstractStorageCommonSettings
    {
        protected AbstractBackupJobStorageSettings(StorageTypeEnum storageType) : base(storageType) { }

        public required TStorageCommonSettings CommonSettings { get; init; }

        /// <summary>
        /// Each storage kind decides its default name, e.g. bucket name, folder path or
        /// server:port.
        /// </summary>
        protected override string DefaultName => CommonSettings.GetDefaultName();

        public override AbstractStorageCommonSettings GetCommonSettings()
            => CommonSettings;
    }
}
