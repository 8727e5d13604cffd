using Tortevik.SqlBak3.App.Job.Common.Storage;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Job.Common.BackupJob;

public interface IBackupJobStorageSettings : IJobStorageSettings
{
    /// <summary>
    /// Used only when the upload to the other storages fails.
    /// </summary>
    bool IsEmergency { get; }

    IDictionary<BackupKindEnum, IStorageKeepSettings>? KeepSettings { get; }

    IEnumerable<BackupKindEnum> BackupKinds { get; }
}

/// <summary>
/// How long the backups of one kind are kept.
/// </summary>
public interface IStorageKeepSettings
{
    /// <summary>
    /// Null or <see cref="TimeSpan.MaxValue"/> keeps them all.
    /// </summary>
    TimeSpan? Duration { get; }

    int? Amount { get; }
}
