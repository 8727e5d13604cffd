/*
 * Records maintenance job runs as plain in-memory objects. Starting a run creates a
 * MaintenanceJobRunTraceInfo; starting a handler creates a MaintenanceHandlerTraceInfo whose
 * constructor appends it to that run's handler list; the finish methods set FinishedAt and
 * IsSuccess on those same objects. Every Do* method completes synchronously, and each one that
 * receives an interface casts it back to the concrete class, so only traces created by this tracer
 * are accepted.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.SqlBak3.Common.Notification;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;

/// <summary>
/// Maintenance job run tracer.
/// </summary>
internal class MaintenanceJobRunTracer : AbstractMaintenanceJobRunTracer
{
    /// <summary>
    /// Creates tracer.
    /// </summary>
    public MaintenanceJobRunTracer(ILogger<MaintenanceJobRunTracer> logger) : base(logger)
    {

    }

    /// <summary>
    /// Loading a run by ID always throws NotSupportedException; runs exist only as the objects
    /// handed out by the start method.
    /// </summary>
    protected override Task<IMaintenanceJobRunTraceInfo> DoLoadMaintenanceJobRunTraceInfoAsync(string jobRunId, CancellationToken cancellationToken)
    {
        throw new NotSupportedException();
    }

    protected override Task<IMaintenanceJobRunTraceInfo> DoTraceMaintenanceJobRunStartedAsync(string jobId, string jobRunId, DateTime startedAt, JobStartModeEnum startMode, CancellationToken cancellationToken)
    {
        // The new run starts with an empty handler list; StartedAt and StartMode are set by the
        // initializer, and FinishedAt and IsSuccess stay unset until the finish method runs.
        var trace = new MaintenanceJobRunTraceInfo(jobId, jobRunId)
        {
            StartedAt = startedAt,
            StartMode = startMode,
        };

        return Task.FromResult<IMaintenanceJobRunTraceInfo>(trace);
    }

    protected override Task DoTraceJobRunFinishedAsync(IJobRunTraceInfo jobRunTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        // Only MaintenanceJobRunTraceInfo instances are accepted; another trace type throws
        // ArgumentException instead of being ignored.
        var trace = jobRunTraceInfo as MaintenanceJobRunTraceInfo ?? throw new ArgumentException($"Expected {typeof(MaintenanceJobRunTraceInfo)}.", nameof(jobRunTraceInfo));

        trace.FinishedAt = finishedAt;
        trace.IsSuccess = isSuccess;

        return Task.CompletedTask;
    }

    protected override Task<IMaintenanceHandlerTraceInfo> DoTraceMaintenanceHandlerStartedAsync(IMaintenanceJobRunTraceInfo jobRunTraceInfo, string uniqueSourceId, MaintenanceHandlerTypeEnum maintenanceHandlerType, DateTime startedAt, CancellationToken cancellationToken)
    {
        var jobRun = jobRunTraceInfo as MaintenanceJobRunTraceInfo ?? throw new ArgumentException($"Expected {typeof(MaintenanceJobRunTraceInfo)}.", nameof(jobRunTraceInfo));

        // The constructor adds the handler to jobRun.MaintenanceHandlers before the initializer
        // sets its fields, so the handler is already listed when it is returned.
        var maintenanceHandlerTraceInfo = new MaintenanceHandlerTraceInfo(jobRun)
        {
            SourceId = uniqueSourceId,
            MaintenanceHandlerType = maintenanceHandlerType,
            StartedAt = startedAt,
        };

        return Task.FromResult<IMaintenanceHandlerTraceInfo>(maintenanceHandlerTraceInfo);
    }

    protected override Task DoTraceMaintenanceHandlerFinishedAsync(IMaintenanceHandlerTraceInfo maintenanceHandlerTraceInfo, DateTime finishedAt, bool isSuccess, CancellationToken cancellationToken)
    {
        // The same cast rule applies to handlers: a trace not built by this tracer throws
        // ArgumentException.
        var trace = maintenanceHandlerTraceInfo as MaintenanceHandlerTraceInfo ?? throw new ArgumentException($"Expected {typeof(MaintenanceHandlerTraceInfo)}.", nameof(maintenanceHandlerTraceInfo));

        trace.FinishedAt = finishedAt;
        trace.IsSuccess = isSuccess;

        return Task.CompletedTask;
    }

    internal class MaintenanceJobRunTraceInfo : JobRunTraceInfo, IMaintenanceJobRunTraceInfo
    {
        public MaintenanceJobRunTraceInfo(string jobId, string jobRunId) : base(jobId, jobRunId)
        {
            // Starts empty; the MaintenanceHandlerTraceInfo constructor appends handlers to it.
            MaintenanceHandlers = [];
        }

        internal List<MaintenanceHandlerTraceInfo> MaintenanceHandlers { get; }

        /// <summary>
        /// The interface view returns the same list as IEnumerable, so readers through the
        /// interface see handlers added later.
        /// </summary>
        IEnumerable<IMaintenanceHandlerTraceInfo> IMaintenanceJobRunTraceInfo.MaintenanceHandlers => MaintenanceHandlers;
    }

    internal class MaintenanceHandlerTraceInfo : AbstractTraceInfo, IMaintenanceHandlerTraceInfo
    {
        public MaintenanceHandlerTraceInfo(MaintenanceJobRunTraceInfo jobRun)
        {
            JobRun = jobRun;
            // Constructing a handler changes its parent: every construction appends one more entry
            // to jobRun.MaintenanceHandlers.
            jobRun.MaintenanceHandlers.Add(this);
        }

        internal MaintenanceJobRunTraceInfo JobRun { get; }

        public required string SourceId { get; init; }

        public required MaintenanceHandlerTypeEnum MaintenanceHandlerType { get; init; }

        IMaintenanceJobRunTraceInfo IMaintenanceHandlerTraceInfo.JobRun => JobRun;
    }
}
