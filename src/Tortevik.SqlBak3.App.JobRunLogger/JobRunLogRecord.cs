/*
 * Holds one log entry's fields as required settable properties and copies the given parameters
 * into a new JobRunLogParameterCollection, whose values can later change though the Parameters
 * reference cannot.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

public sealed class JobRunLogRecord : IJobRunLogRecord
{
    public JobRunLogRecord(IEnumerable<KeyValuePair<string, string>> parameters)
    {
        this.Parameters = new JobRunLogParameterCollection(parameters);
    }

    /// <summary>
    /// A null sequence passes through as null.
    /// </summary>
    public JobRunLogRecord(IEnumerable<(string key, string value)> parameters)
        : this(parameters?.Select(p => new KeyValuePair<string, string>(p.key, p.value))) { }

    public required string JobRunId { get; set; }
    public required string Id { get; set; }
    public required DateTime Timestamp { get; set; }
    public required string MessageId { get; set; }
    public required JobRunLogLevelEnum LogLevel { get; set; }
    public required bool IsPermanent { get; set; }
    public IJobRunLogParameterCollection Parameters { get; }
}
