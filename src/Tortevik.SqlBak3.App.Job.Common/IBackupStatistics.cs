using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Job.Common;

/// <summary>
/// The results of earlier backups of a source's objects.
/// </summary>
public interface IBackupStatistics
{
    IAsyncEnumerable<IObjectBackupResult> GetObjectBackupResultsAsync(string sourceId, string[] objectNames, string? jobId);
}

public interface IObjectBackupResult
{
    bool IsSuccess { get; }

    BackupTypeEnum BackupType { get; }

    BackupSpecificInfo? BackupSpecificInfo { get; }
}
