namespace Tortevik.SqlBak3.App.Source.Common;

using JobRunLogger;
using Tortevik.SqlBak3.App.Common;
using Tortevik.TemporaryObjects;

/// <summary>
/// Abstract class <see cref="ObjectOperationContext"/> that is the base for operations on data source objects.
/// </summary>
public abstract class ObjectOperationContext
{
    /// <summary>
    /// Optional parameter to identify the job run.
    /// </summary>
    public string? JobRunId { get; init; }

    /// <summary>
    /// Gets the unique identifier of the job.
    /// </summary>
    public string? JobId { get; init; }
    
    /// <summary>
    /// The unique identifier of the data source.
    /// </summary>
    public required string SourceId { get; init; }
    
    /// <summary>
    /// The logger used for logging job run information.
    /// </summary>
    public IJobRunLogger? JobRunLogger { get; init; }

    /// <summary>
    /// <see cref="ITemporaryObjectsHandler"/> for temporary objects.
    /// </summary>
    public ITemporaryObjectsHandler? TemporaryObjectsHandler { get; init; }

    /// <summary>
    /// Gets or sets the path resolver.
    /// </summary>
    /// <remarks>
    /// The path resolver is used by the <see cref="ISourceObjectsHandler"/> implementation to resolve paths to file resources.
    /// </remarks>
    public required IPathResolver PathResolver { get; init; }
}
