using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;

namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// Represents the context used for restoring a backup.
/// </summary>
public sealed class ObjectRestoreContext : ObjectOperationContext
{
    /// <summary>
    /// Gets the <see cref="IRestoreJobRunTracer"/> used for tracking the progress of a backup restore operation.
    /// </summary>
    public IRestoreJobRunTracer? JobRunTracer { get; init; }
}
