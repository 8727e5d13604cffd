/*
 * Runs a maintenance job by walking each source and, within it, each of its maintenance handlers
 * in order. For each handler it writes a log line, opens a trace, and runs the handler's text
 * through the base runner's ExecuteScriptAsync, passing the objects handler built for that source.
 * It then closes the trace with the outcome. A handler that fails and may not continue ends the
 * whole run at once, skipping all remaining handlers and sources.
 */
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;

namespace Tortevik.SqlBak3.App.Job.Runner;

/// <summary>
/// Runs a maintenance job: the maintenance handlers of each source in their order (a shell script, or a script that the source
/// runs), each logged and traced. A failing one stops the job unless it may continue on error.
/// </summary>
public class MaintenanceJobRunner(IServiceProvider serviceProvider) : AbstractJobRunner<IMaintenanceJobRunTracer, IMaintenanceJobRunTraceInfo>(serviceProvider)
{
    protected override async Task DoRunAsync(IJobSettings jobSettings, IJobRunParams jobRunParams, CancellationToken cancellationToken)
    {
        foreach (var source in ((IMaintenanceJobSettings)jobSettings).Sources)
        {
            // Built once per source and shared by every maintenance handler of that source.
            var handler = SourceObjectsHandlerFactory.CreateHandler(source, jobSettings);
            foreach (var maintenanceHandler in source.MaintenanceHandlers)
            {
                var operation = JobRunLoggerUtils.ToEnumDisplayNameParameterValue(maintenanceHandler.MaintenanceHandlerType);
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "SourceMaintainingI3", ("source-name", source.SourceName), ("operation", operation),
                    ("source-type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(source.SourceType)), cancellationToken).ConfigureAwait(false);
                var traceInfo = await Tracer.TraceMaintenanceHandlerStartedAsync(JobRun, source.UniqueId, maintenanceHandler.MaintenanceHandlerType, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
                // Only source-script handlers carry a timeout; any other handler passes null.
                bool isSuccess = await ExecuteScriptAsync(maintenanceHandler.Text, (maintenanceHandler as SourceScriptMaintenanceHandlerSettings)?.Timeout,
                    maintenanceHandler.ContinueOnError, operation, handler, source.SourceName, null, cancellationToken).ConfigureAwait(false);
                // The trace counts a step as successful when it succeeded or when its failure is
                // allowed, so a tolerated failure is recorded as success.
                await Tracer.TraceMaintenanceHandlerFinishedAsync(traceInfo, DateTime.UtcNow, isSuccess || maintenanceHandler.ContinueOnError, cancellationToken).ConfigureAwait(false);
                if (!isSuccess && !maintenanceHandler.ContinueOnError)
                {
                    // Returns instead of breaking, so the later sources are skipped as well as the
                    // later handlers.
                    return;
                }
            }
        }
    }
}
