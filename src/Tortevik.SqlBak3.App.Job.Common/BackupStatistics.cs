using System.Text.Json;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;

namespace Tortevik.SqlBak3.App.Job.Common;

/// <summary>
/// The results of earlier backups, kept in a JSON file (the CLI keeps no database): a backup job run adds its successful
/// backups with <see cref="SaveAsync"/> when it finishes; only the newest of each job, source, object and backup type stays.
/// </summary>
public sealed class BackupStatistics(string filePath) : IBackupStatistics
{
    private sealed record ObjectBackupResult(string? JobId, string SourceId, string ObjectName, BackupTypeEnum BackupType, BackupSpecificInfo? BackupSpecificInfo)
        : IObjectBackupResult
    {
        public bool IsSuccess => true;
    }

    /// <summary>
    /// The newest first.
    /// </summary>
    public async IAsyncEnumerable<IObjectBackupResult> GetObjectBackupResultsAsync(string sourceId, string[] objectNames, string? jobId)
    {
        var results = await LoadAsync(CancellationToken.None).ConfigureAwait(false);
        for (var i = results.Count - 1; i >= 0; i--)
        {
            if (results[i].SourceId == sourceId && results[i].JobId == jobId && objectNames.Contains(results[i].ObjectName))
            {
                yield return results[i];
            }
        }
    }

    public async Task SaveAsync(IBackupJobRunTraceInfo jobRunTraceInfo, CancellationToken cancellationToken = default)
    {
        var added = jobRunTraceInfo.Backups
            .Where(x => x.IsSuccess == true && x.BackupType.HasValue)
            .Select(x => new ObjectBackupResult(jobRunTraceInfo.JobId, x.SourceId, x.ObjectName, x.BackupType!.Value, x.BackupSpecificInfo))
            .ToList();
        var results = (await LoadAsync(cancellationToken).ConfigureAwait(false))
            // A full backup starts a new chain: the object's earlier backups of every type go.
            .Where(x => !added.Any(y => (y.JobId, y.SourceId, y.ObjectName) == (x.JobId, x.SourceId, x.ObjectName)
                && (y.BackupType == x.BackupType || y.BackupType.GetBackupKind() == BackupKindEnum.Full)))
            .Concat(added)
            .ToList();

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
        await using var stream = File.Create(filePath);
        await JsonSerializer.SerializeAsync(stream, results, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    private async Task<List<ObjectBackupResult>> LoadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(filePath))
        {
            return [];
        }

        await using var stream = File.OpenRead(filePath);
        return await JsonSerializer.DeserializeAsync<List<ObjectBackupResult>>(stream, cancellationToken: cancellationToken).ConfigureAwait(false) ?? [];
    }
}
