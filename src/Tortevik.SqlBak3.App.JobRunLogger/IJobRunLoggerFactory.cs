/*
 * Creates a logger for a job run id with an optional minimum level, and exposes a settable
 * factory-wide minimum level.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

public interface IJobRunLoggerFactory
{
    IJobRunLogger CreateJobRunLogger(string jobRunId, JobRunLogLevelEnum? minimumLogLevel = default);
    JobRunLogLevelEnum MinimumLogLevel { get; set; }
}
