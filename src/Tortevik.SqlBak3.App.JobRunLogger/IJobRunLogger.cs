namespace Tortevik.SqlBak3.App.JobRunLogger;

/// <summary>
/// Writes the log of one job run: each record goes to every <see cref="IJobRunLogWriter"/> and is kept for the run's report.
/// </summary>
public interface IJobRunLogger : IJobRunLogWriter
{
    string JobRunId { get; }

    JobRunLogLevelEnum MinimumLogLevel { get; }

    /// <summary>
    /// Null parameters mean none. The returned record exists even when its level is below
    /// MinimumLogLevel.
    /// </summary>
    Task<IJobRunLogRecord> WriteAsync(JobRunLogLevelEnum logLevel, string messageId, IEnumerable<KeyValuePair<string, string>>? parameters, DateTime? timestamp = null, bool? isPermanent = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records kept so far, in the order they were added.
    /// </summary>
    IEnumerable<IJobRunLogRecord> GetLogRecords();
}
