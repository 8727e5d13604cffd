using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Job.Common;

/// <summary>
/// What one run of a job is started with, beside its settings.
/// </summary>
public interface IJobRunParams
{
    string JobRunId { get; }

    JobStartModeEnum StartMode { get; }

    /// <summary>
    /// The file the job was read from, for the job-run log.
    /// </summary>
    string? JobSettingsFilePath { get; }
}

public class JobRunParams : IJobRunParams
{
    public required string JobRunId { get; init; }

    public JobStartModeEnum StartMode { get; init; } = JobStartModeEnum.FromCommandLine;

    public string? JobSettingsFilePath { get; init; }
}
