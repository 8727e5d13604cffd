/*
 * Maps the generic job-run tracer contract onto maintenance runs, whose trace is a run holding a
 * list of maintenance handler entries. Public methods forward to protected abstract hooks that a
 * concrete subclass implements. The base tracer's generic hooks are routed to the same maintenance
 * hooks, so both entry points share one implementation. The handler methods call JobRunTracerUtils
 * guards before their hook. The overrides at the end cast the generic run to
 * IMaintenanceJobRunTraceInfo to decide completion and success, and to close open handlers as
 * failed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.App.JobRunTracer.Notification;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.SqlBak3.Common.Notification;
using Tortevik.SqlBak3.Common.Storage;


namespace Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;


public abstract class AbstractMaintenanceJobRunTracer: AbstractJobRunTracer, IMaintenanceJobRunTracer
{
    #region Abstraction
    /// <summary>
    /// Subclasses supply the storage: these four hooks do the actual loading, creating and updating
    /// of trace objects, and each public method below ends in one of them.
    /// </summary>
    protected abstract Task<IMaintenanceJobRunTraceInfo> DoLoadMaintenanceJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken);
    protected abstract Task<IMaintenanceJobRunTraceInfo> DoTraceMaintenanceJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken);
    protected abstract Task<IMaintenanceHandlerTraceInfo> DoTraceMaintenanceHandlerStartedAsync(IMaintenanceJobRunTraceInfo jobRunTraceInfo, string uniqueSourceId, MaintenanceHandlerTypeEnum maintenanceHandlerType, DateTime startedAt, CancellationToken cancellationToken);
    protected abstract Task DoTraceMaintenanceHandlerFinishedAsync(IMaintenanceHandlerTraceInfo maintenanceHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken);
    #endregion


    #region Constructor
    protected AbstractMaintenanceJobRunTracer(ILogger logger): base(logger)
    {
    }
    #endregion


    #region IMaintenanceJobRunTracer implementation
    public Task<IMaintenanceJobRunTraceInfo> LoadMaintenanceJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken = default)
        => DoLoadMaintenanceJobRunTraceInfoAsync(jobRunId, cancellationToken);


    /// <summary>
    /// Task&lt;T&gt; is not covariant, so the maintenance result cannot be returned directly as
    /// Task&lt;IJobRunTraceInfo&gt;; awaiting it and returning the value performs the upcast.
    /// </summary>
    protected override async Task<IJobRunTraceInfo> DoLoadJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken)
        => await DoLoadMaintenanceJobRunTraceInfoAsync(jobRunId, cancellationToken).ConfigureAwait(false);


    public Task<IMaintenanceJobRunTraceInfo> TraceMaintenanceJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken = default)
        => DoTraceMaintenanceJobRunStartedAsync(jobId, jobRunId, startedAt, startMode, cancellationToken);


    /// <summary>
    /// Same adapter for the start of a run, so starting through the base tracer and through
    /// TraceMaintenanceJobRunStartedAsync reach one hook.
    /// </summary>
    protected override async Task<IJobRunTraceInfo> DoTraceJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken)
        => await DoTraceMaintenanceJobRunStartedAsync(jobId, jobRunId, startedAt, startMode, cancellationToken).ConfigureAwait(false);


    public Task<IMaintenanceHandlerTraceInfo> TraceMaintenanceHandlerStartedAsync(IMaintenanceJobRunTraceInfo jobRunTraceInfo, string uniqueSourceId, MaintenanceHandlerTypeEnum maintenanceHandlerType, DateTime startedAt, CancellationToken cancellationToken = default)
    {
        // The run is passed to JobRunTracerUtils.EnsureNotFinished before any handler entry is
        // created for it. This method is not async, so anything that check throws surfaces from
        // the call itself rather than from the returned task.
        JobRunTracerUtils.EnsureNotFinished(jobRunTraceInfo);
        return DoTraceMaintenanceHandlerStartedAsync(jobRunTraceInfo, uniqueSourceId, maintenanceHandlerType, startedAt, cancellationToken);
    }


    public Task TraceMaintenanceHandlerFinishedAsync(IMaintenanceHandlerTraceInfo maintenanceHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken = default)
    {
        // The guard is applied to the handler entry, not to its run.
        // FinishAllUpcompletedAsFailedAsync calls this only for handlers that IsFinished reports
        // as open.
        JobRunTracerUtils.EnsureNotFinished(maintenanceHandlerTraceInfo);
        return DoTraceMaintenanceHandlerFinishedAsync(maintenanceHandlerTraceInfo, finishedAt, isSuccess, cancellationToken);
    }
    #endregion


    #region AbstractJobRunTracer overrides
    /// <summary>
    /// A run of any other type, or null, fails the as-cast and raises ArgumentException before the
    /// completeness check runs.
    /// </summary>
    protected override void EnsureJobComleted(IJobRunTraceInfo jobRunTraceInfo)
    {
        var jobRun = (jobRunTraceInfo as IMaintenanceJobRunTraceInfo) ?? throw new ArgumentException($"Expected {typeof(IMaintenanceJobRunTraceInfo)}", nameof(jobRunTraceInfo));
        JobRunTracerUtils.EnsureAllFinished(jobRun);
    }
    #endregion


    /// <summary>
    /// The base cleanup runs first. Afterwards, if the run is still not reported finished, each
    /// handler that is still open is closed with isSuccess false and the same finishedAt. The
    /// closes are awaited one at a time in list order.
    /// </summary>
    protected override async Task FinishAllUpcompletedAsFailedAsync(IJobRunTraceInfo jobRunTraceInfo, DateTime finishedAt, CancellationToken cancellationToken)
    {
        await base.FinishAllUpcompletedAsFailedAsync(jobRunTraceInfo, finishedAt, cancellationToken).ConfigureAwait(false);

        if (!JobRunTracerUtils.IsFinished(jobRunTraceInfo))
        {
            var jobRun = (jobRunTraceInfo as IMaintenanceJobRunTraceInfo) ?? throw new ArgumentException($"Expected {typeof(IMaintenanceJobRunTraceInfo)}.", nameof(jobRunTraceInfo));

            foreach (var maintenanceHandler in jobRun.MaintenanceHandlers)
            {
                if (!JobRunTracerUtils.IsFinished(maintenanceHandler))
                {
                    await TraceMaintenanceHandlerFinishedAsync(maintenanceHandler, finishedAt, false, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Success is decided by JobRunTracerUtils.IsAllFinishedSuccessfully on the whole maintenance
    /// run; the same cast rule as in EnsureJobComleted applies first.
    /// </summary>
    protected override bool IsJobCompletedSuccessfully(IJobRunTraceInfo jobRunTraceInfo)
    {
        var jobRun = (jobRunTraceInfo as IMaintenanceJobRunTraceInfo) ?? throw new ArgumentException($"Expected {typeof(IMaintenanceJobRunTraceInfo)}.", nameof(jobRunTraceInfo));
        return JobRunTracerUtils.IsAllFinishedSuccessfully(jobRun);
    }
}
