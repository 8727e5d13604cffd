using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Common.Storage;

/// <summary>
/// A place that a job keeps its backups in.
/// </summary>
public interface IJobStorageSettings
{
    StorageTypeEnum StorageType { get; }

    string StorageId { get; }

    /// <summary>
    /// The id that tells the storage apart in the job run's trace.
    /// </summary>
    string UniqueId { get; }

    string? CustomName { get; }

    string StorageName { get; }
}

public abstract class AbstractJobStorageSettings : IJobStorageSettings
{
    protected AbstractJobStorageSettings(StorageTypeEnum storageType)
    {
        StorageType = storageType;
    }

    public StorageTypeEnum StorageType { get; }

    public string StorageId { get; init; }

    public string UniqueId { get; init; }

    public string? CustomName { get; init; }

    protected abstract string DefaultName { get; }

    public string StorageName => CustomName ?? DefaultName;
}
