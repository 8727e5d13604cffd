using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

namespace Tortevik.SqlBak3.App.Source.Common;

using Tortevik.SqlBak3.Common.Backup;

/// <summary>
/// Represents the context used for backing up database objects.
/// </summary>
public sealed class ObjectBackupContext : ObjectOperationContext
{
    /// <summary>
    /// Gets the array of SourceObject instances to be backed up.
    /// </summary>
    [Obsolete]
    public required SourceObject[] SourceObjectsForBackup { get; init; }

    /// <summary>
    /// Gets the array of backup kinds scheduled for the backup operation.
    /// </summary>
    /// <remarks>
    /// This property determines the specific types of backups that should be executed in the current
    /// operation, allowing for flexibility in managing different database backup scenarios.
    /// </remarks>
    public BackupKindEnum[]? ScheduledBackupKinds { get; init; }

    /// <summary>
    /// Gets the job run trace information for the backup operation.
    /// </summary>
    /// <remarks>
    /// The <see cref="JobRunTraceInfo"/> is used to track the progress and status of the backup job,
    /// providing insights into job execution and allowing for debugging and logging.
    /// </remarks>
    public IBackupJobRunTraceInfo? JobRunTraceInfo { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether the backup type can be changed from the initially scheduled backup type.
    /// </summary>
    public bool AllowChangeBackupType { get; init; }

    /// <summary>
    /// Gets a delegate that is called to notify when a backup operation starts.
    /// Provides information about the backups that will be performed if changing the backup
    /// is not allowed it is equal to ScheduledBackupKinds parameter.
    /// </summary>
    public required BackupStartedAsyncNotifier NotifyBackupStartedAsync { get; init; }

    /// <summary>
    /// Gets a delegate that is called to notify when a backup starts.
    /// </summary>
    public required BackupSpecificInfoAsyncNotifier NotifyBackupSpecificInfoAsync { get; init; }
}
