using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Common.Source;

/// <summary>
/// A database server that a job works on.
/// </summary>
public interface IJobSourceSettings
{
    SourceTypeEnum SourceType { get; }

    /// <summary>
    /// The id that names the source in the backup file names.
    /// </summary>
    string SourceId { get; }

    /// <summary>
    /// The id that tells the source apart in the job run's trace.
    /// </summary>
    string UniqueId { get; }

    string? CustomName { get; }

    string SourceName { get; }
}

public abstract class AbstractJobSourceSettings : IJobSourceSettings
{
    protected AbstractJobSourceSettings(SourceTypeEnum sourceType)
    {
        SourceType = sourceType;
    }

    public SourceTypeEnum SourceType { get; }

    public string SourceId { get; init; }

    public string UniqueId { get; init; }

    public string? CustomName { get; init; }

    protected abstract string DefaultName { get; }

    public string SourceName => CustomName ?? DefaultName;
}
