using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// Tells the job that a backup starts; returns the base name (without extension) of the backup files.
/// </summary>
public delegate Task<string> BackupStartedAsyncNotifier(BackupStartedNotificationArgs args, CancellationToken cancellationToken);

/// <summary>
/// Hands the job what the source records about the backup beside its files.
/// </summary>
public delegate Task BackupSpecificInfoAsyncNotifier(BackupSpecificInfoNotificationArgs args, CancellationToken cancellationToken);

/// <summary>
/// Handed to BackupStartedAsyncNotifier. BackupSpecificInfo may be null.
/// </summary>
public class BackupStartedNotificationArgs(string sourceId, string objectName, BackupTypeEnum backupType, DateTimeOffset backupAt, BackupSpecificInfo? backupSpecificInfo)
{
    public string SourceId { get; } = sourceId;

    public string ObjectName { get; } = objectName;

    public BackupTypeEnum BackupType { get; } = backupType;

    public DateTimeOffset BackupAt { get; } = backupAt;

    public BackupSpecificInfo? BackupSpecificInfo { get; } = backupSpecificInfo;
}

/// <summary>
/// BackupSpecificInfo may be null.
/// </summary>
public class BackupSpecificInfoNotificationArgs(BackupSpecificInfo? backupSpecificInfo)
{
    public BackupSpecificInfo? BackupSpecificInfo { get; } = backupSpecificInfo;
}
