/*
 * Ties an event handler trace to its job run: construction appends it to that run's EventHandlers,
 * and the interface exposes the run as IJobRunTraceInfo.
 */
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.JobRunTracer.EventHandler;

internal class JobEventHandlerTraceInfo :
    AbstractEventHandlerTraceInfo,
    IJobEventHandlerTraceInfo
{
    public JobEventHandlerTraceInfo(JobRunTraceInfo jobRun)
    {
        JobRun = jobRun;
        jobRun.EventHandlers.Add(this);
    }

    internal JobRunTraceInfo JobRun { get; }

    IJobRunTraceInfo IJobEventHandlerTraceInfo.JobRun => JobRun;
}
