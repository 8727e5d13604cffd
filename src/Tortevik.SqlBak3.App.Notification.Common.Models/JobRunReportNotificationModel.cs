/*
 * Shared base for run-report payloads: a derived model passes its job type and log entries through
 * the constructor, and the rest of the run summary comes from required init properties. Log
 * entries are abstract, so each job type supplies its own message text through GetMessage.
 */
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Common.Models
{
    public abstract class JobRunReportNotificationModel : BaseNotificationModel
    {
        private readonly IEnumerable<LogItem> _logs;

        protected JobRunReportNotificationModel(
            JobTypeEnum jobType,
            IEnumerable<LogItem> logs
        )
        {
            JobType = jobType;
            // Logs returns this stored result rather than the caller's argument.
            _logs = logs.ToArrayIfNotArray();
        }

        public required string JobName { get; init; }
        public required string JobId { get; init; }
        public JobTypeEnum JobType { get; }
        public required string JobRunId { get; init; }
        public required DateTime StartedAt { get; init; }
        public required DateTime FinishedAt { get; init; }
        public required bool IsSuccess { get; init; }

        public IEnumerable<LogItem> Logs => _logs;

        public abstract class LogItem
        {
            public required DateTime Timestamp { get; init; }
            public required JobRunLogLevelEnum LogLevel { get; init; }

            public abstract string GetMessage();
        }
    }
}
