/*
 * Read-only view of one log entry: owning job run, record id, time, message id, level, permanence
 * flag and parameters.
 */
using System;

namespace Tortevik.SqlBak3.App.JobRunLogger
{
    public interface IJobRunLogRecord
    {
        string JobRunId { get; }
        string Id { get; }
        DateTime Timestamp { get; }
        string MessageId { get; }
        JobRunLogLevelEnum LogLevel { get; }
        bool IsPermanent { get; }
        IJobRunLogParameterCollection Parameters { get; }
    }
}
