/*
 * Event-handler trace attached directly to a job run, not a backup operation.
 */
namespace Tortevik.SqlBak3.App.JobRunTracer.EventHandler;

public interface IJobEventHandlerTraceInfo : IEventHandlerTraceInfo
{
    IJobRunTraceInfo JobRun { get; }
}
