/*
 * Contract for recording a maintenance job run: start the run, then start and finish each
 * maintenance handler inside it. Each start call returns a trace object that the matching later
 * call takes, so the run must be started before its handlers.
 */
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Maintenance;

namespace Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;

public interface IMaintenanceJobRunTracer : IJobRunTracer
{
    /// <summary>
    /// Rebuilds the trace of an existing run from its id, so handlers can still be traced against
    /// that run.
    /// </summary>
    Task<IMaintenanceJobRunTraceInfo> LoadMaintenanceJobRunTraceInfoAsync(
        string jobRunId, CancellationToken cancellationToken = default);

    Task<IMaintenanceJobRunTraceInfo> TraceMaintenanceJobRunStartedAsync(
        string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode,
        CancellationToken cancellationToken = default);

    Task<IMaintenanceHandlerTraceInfo> TraceMaintenanceHandlerStartedAsync(
        IMaintenanceJobRunTraceInfo jobRunTraceInfo, string uniqueSourceId,
        MaintenanceHandlerTypeEnum maintenanceHandlerType, DateTime startedAt,
        CancellationToken cancellationToken = default);

    Task TraceMaintenanceHandlerFinishedAsync(
        IMaintenanceHandlerTraceInfo maintenanceHandlerTraceInfo, DateTime finishedAt,
        bool isSuccess, CancellationToken cancellationToken = default);
}
