/*
 * Builds a record for each write, drops it if its level is below the run's minimum, and otherwise
 * stores it and passes it to each writer given at construction, one after another in their given
 * order. The record list is shared between writes and report reads, so both take a lock on it.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

/// <summary>
/// The log of one job run: drops records below its minimum level, hands the others to every writer and keeps them for the run's report.
/// </summary>
internal sealed class JobRunLogger : IJobRunLogger
{
    private readonly IJobRunLogRecordIdGenerator _idGenerator;
    private readonly IJobRunLogWriter[] _writers;
    private readonly List<IJobRunLogRecord> _logRecords = [];

    public JobRunLogger(string jobRunId, JobRunLogLevelEnum minimumLogLevel, IJobRunLogRecordIdGenerator idGenerator, IEnumerable<IJobRunLogWriter> writers)
    {
        JobRunId = jobRunId;
        MinimumLogLevel = minimumLogLevel;
        _idGenerator = idGenerator;
        // The writer sequence is copied once, so later changes to the source sequence don't reach
        // this logger.
        _writers = writers.ToArray();
    }

    public string JobRunId { get; }

    public JobRunLogLevelEnum MinimumLogLevel { get; }

    public async Task<IJobRunLogRecord> WriteAsync(JobRunLogLevelEnum logLevel, string messageId, IEnumerable<KeyValuePair<string, string>>? parameters, DateTime? timestamp = null, bool? isPermanent = null, CancellationToken cancellationToken = default)
    {
        // A record is built and returned even below the minimum level, but such a record is
        // neither stored nor written. A missing timestamp becomes the current UTC time; a missing
        // isPermanent becomes true.
        var logRecord = new JobRunLogRecord(parameters ?? [])
        {
            JobRunId = JobRunId,
            Id = _idGenerator.GetLogRecordUniqueId(),
            Timestamp = timestamp ?? DateTime.UtcNow,
            MessageId = messageId,
            LogLevel = logLevel,
            IsPermanent = isPermanent ?? true,
        };

        if (logLevel >= MinimumLogLevel)
        {
            lock (_logRecords)
            {
                _logRecords.Add(logRecord);
            }

            await WriteAsync(logRecord, cancellationToken).ConfigureAwait(false);
        }

        return logRecord;
    }

    /// <summary>
    /// Also called directly to send an already stored record again. It repeats the level check but
    /// never adds to the list, so a record passed here twice is written twice and stored at most
    /// once.
    /// </summary>
    public async Task WriteAsync(IJobRunLogRecord logRecord, CancellationToken cancellationToken = default)
    {
        if (logRecord.LogLevel < MinimumLogLevel)
        {
            return;
        }

        foreach (var writer in _writers)
        {
            await writer.WriteAsync(logRecord, cancellationToken).ConfigureAwait(false);
        }
    }

    public IEnumerable<IJobRunLogRecord> GetLogRecords()
    {
        lock (_logRecords)
        {
            // A copy is taken under the lock, so callers can enumerate it while other writes go
            // on.
            return _logRecords.ToArray();
        }
    }
}
