using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.JobRunTracer;
using Tortevik.SqlBak3.App.Notification.Common.Models;

namespace Tortevik.SqlBak3.App.Job.Common.Factory;

/// <summary>
/// Makes the report of a finished job run that its notifications carry.
/// </summary>
public interface INotificationModelsFactory
{
    JobRunReportNotificationModel GetJobRunReportNotificationModel(IJobSettings jobSettings, IJobRunTraceInfo traceInfo, IEnumerable<IJobRunLogRecord> logRecords);
}
