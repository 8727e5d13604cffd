namespace Tortevik.SqlBak3.App.JobRunLogger;

/// <summary>
/// A log record whose value parameter is rewritten as the work goes on.
/// </summary>
public interface IProgressBar : IDisposable
{
    IJobRunLogRecord? LogRecord { get; }

    Task SetValueAsync(int value, CancellationToken cancellationToken);

    Task SetValueAsync(string value, CancellationToken cancellationToken);

    /// <summary>
    /// Holds the bar across several updates. Dispose the returned object to release it.
    /// </summary>
    Task<IDisposable> LockAsync(CancellationToken cancellationToken = default);
}
