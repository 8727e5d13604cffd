using System.Text.Json;

namespace Tortevik.SqlBak3.App.Job.Common;

/// <summary>
/// How many times in a row each job has failed, kept in a JSON file (the CLI keeps no database), for the <c>threshold</c>
/// of the failure notification.
/// </summary>
public sealed class FailedJobRuns(string filePath)
{
    /// <summary>
    /// Adds the outcome of a job's run and gives the number of failed runs in a row that ends with it (0 after a success).
    /// </summary>
    public async Task<int> CountAsync(string jobKey, bool isSuccess, CancellationToken cancellationToken = default)
    {
        var counts = File.Exists(filePath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(await File.ReadAllTextAsync(filePath, cancellationToken).ConfigureAwait(false)) ?? [] : [];
        counts[jobKey] = isSuccess ? 0 : counts.GetValueOrDefault(jobKey) + 1;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
        await File.WriteAllTextAsync(filePath, JsonSerializer.Serialize(counts), cancellationToken).ConfigureAwait(false);
        return counts[jobKey];
    }
}
