using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Job.Common.BackupJob;

public interface IBackupJobSettings : IJobSettings
{
    IEnumerable<IBackupJobSourceSettings> Sources { get; }

    IEnumerable<IBackupJobStorageSettings> Storages { get; }

    IBackupJobCompressionSettings CompressionSettings { get; }

    BackupProcedureOrderEnum BackupProcedureOrder { get; }
}

public interface IBackupJobRunParams : IJobRunParams
{
    BackupKindEnum BackupKind { get; }

    /// <summary>
    /// Overrides the sources' own setting when given.
    /// </summary>
    bool? CopyOnly { get; }
}

public class BackupJobRunParams : JobRunParams, IBackupJobRunParams
{
    public BackupKindEnum BackupKind { get; init; } = BackupKindEnum.Full;

    public bool? CopyOnly { get; init; }
}

public interface IBackupJobCompressionSettings
{
    ArchiveEngineEnum ArchiveEngine { get; }

    bool IsEnabled { get; }

    CompressionLevelEnum CompressionLevel { get; }

    string? Password { get; }

    /// <summary>
    /// Bytes; null for one volume.
    /// </summary>
    long? MaxVolumeSize { get; }
}

public interface IBackupJobRunSuccessNotificationSettings : Notification.IJobRunSuccessNotificationSettings
{
    /// <summary>
    /// No notice when the run made differential backups only.
    /// </summary>
    bool SkipDifferential { get; }

    /// <summary>
    /// No notice when the run made incremental backups only.
    /// </summary>
    bool SkipIncremental { get; }
}

public interface IBackupJobRunFailedNotificationSettings : Notification.IJobRunFailedNotificationSettings;
