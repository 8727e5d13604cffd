/*
 * Adapts a job run log record into a report log item. The record's timestamp and level are copied
 * once at construction. The message text is rendered from the record on each GetMessage call,
 * using the stored template provider and value formatter.
 */
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using System.Diagnostics.CodeAnalysis;

namespace Tortevik.SqlBak3.App.Notification.Models
{
    internal class JobRunLogItem : JobRunReportNotificationModel.LogItem
    {
        private readonly IJobRunLogRecord _logRecord;
        private readonly IJobRunLogMessageTemplateProvider _messageTemplateProvider;
        private readonly IJobRunLogParameterValueFormatter _parameterValueFormatter;

        /// <summary>
        /// Declares that this constructor sets the base type's required members, so callers need no
        /// object initializer.
        /// </summary>
        [SetsRequiredMembers]
        public JobRunLogItem(IJobRunLogRecord logRecord, IJobRunLogMessageTemplateProvider messageTemplateProvider, IJobRunLogParameterValueFormatter parameterValueFormatter)
        {
            _logRecord = logRecord;
            _messageTemplateProvider = messageTemplateProvider;
            _parameterValueFormatter = parameterValueFormatter;
            Timestamp = logRecord.Timestamp;
            LogLevel = logRecord.LogLevel;
        }

        /// <summary>
        /// The message is formatted again on every call, not cached.
        /// </summary>
        public override string GetMessage()
            => _logRecord.GetMessage(_messageTemplateProvider, _parameterValueFormatter);
    }
}
