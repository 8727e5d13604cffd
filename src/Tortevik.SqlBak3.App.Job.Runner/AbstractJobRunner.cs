/*
 * Drives one job run from start to end and leaves the job's own work to DoRunAsync in the
 * subclasses. RunAsync first creates the run's logger, temporary-objects scope and tracer, and
 * traces the start. It then runs the after-job-started handlers, calls DoRunAsync only if those
 * pass, and runs the before-job-finished handlers. Finally it traces the end and sends the
 * notifications. Subclasses mark failures that the trace lacks through HasErrors, and they share
 * RunEventHandlersAsync and ExecuteScriptAsync to run shell or source scripts with logging and
 * tracing. The protected run properties hold no usable value until RunAsync sets them, so these
 * helpers work only during a run.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.EventHandler;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.JobRunTracer;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
using Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Utils.Shell;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.TemporaryObjects;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Job.Runner;

/// <summary>
/// What every job run does around its own work: the job-run log, the tracer, the temporary objects, the job's own
/// event handlers (<c>after_job_started</c>, <c>before_job_finished</c>) and the outcome. One instance runs one job.
/// </summary>
public abstract partial class AbstractJobRunner<TTracer, TJobRun>(IServiceProvider serviceProvider) : IJobRunner
    where TTracer : IJobRunTracer
    where TJobRun : IJobRunTraceInfo
{
    protected IServiceProvider ServiceProvider { get; } = serviceProvider;

    private ILogger? _logger;

    /// <summary>
    /// The logger is created on first use. Its category is the runtime type, so each subclass logs
    /// under its own type.
    /// </summary>
    protected ILogger Logger => _logger ??= ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());

    /// <summary>
    /// Assigned as the first step of RunAsync, so every later step, the catch blocks included, can
    /// write to it.
    /// </summary>
    protected IJobRunLogger JobRunLogger { get; private set; } = null!;

    /// <summary>
    /// The run's scope of temporary objects: what is registered in it (or in a scope begun from it) is deleted when the run ends.
    /// </summary>
    protected ITemporaryObjectsHandler TemporaryObjects { get; private set; } = null!;

    /// <summary>
    /// The tracer is cast from what the factory returns for the job type. A tracer that is not a
    /// TTracer throws InvalidCastException.
    /// </summary>
    protected TTracer Tracer { get; private set; } = default!;

    /// <summary>
    /// Holds the run's trace record. Every later trace call of the run and its subclasses attaches
    /// to it.
    /// </summary>
    protected TJobRun JobRun { get; private set; } = default!;

    /// <summary>
    /// Set from the job name, the job id or the settings file name, whichever is found first. Empty
    /// until RunAsync runs.
    /// </summary>
    protected string JobName { get; private set; } = string.Empty;

    /// <summary>
    /// Set when something failed that the trace does not hold (a source that could not be opened, a cleanup); the run fails then.
    /// </summary>
    protected bool HasErrors { get; set; }

    /// <summary>
    /// Resolved from the service provider on each access.
    /// </summary>
    protected ISourceObjectsHandlerFactory SourceObjectsHandlerFactory => ServiceProvider.GetRequiredService<ISourceObjectsHandlerFactory>();

    /// <summary>
    /// A source that could not be opened or listed: the run fails, the other sources go on.
    /// </summary>
    protected async Task WriteSourceErrorAsync(IJobSourceSettings source, Exception e, CancellationToken cancellationToken)
    {
        // Only the flag is set; the caller returns and goes on with the next source, and the run
        // fails at the end.
        HasErrors = true;
        Logger.LogError(e, "Can't open source \"{sourceName}\".", source.SourceName);
        await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "SourceGetInfoE1", ("source-name", source.SourceName), ("error", e.Message), cancellationToken).ConfigureAwait(false);
    }

    protected abstract Task DoRunAsync(IJobSettings jobSettings, IJobRunParams jobRunParams, CancellationToken cancellationToken);

    public async Task<IJobRunTraceInfo> RunAsync(IJobSettings jobSettings, IJobRunParams jobRunParams, CancellationToken cancellationToken = default)
    {
        // The logger is keyed by the run id from the run parameters.
        JobRunLogger = ServiceProvider.GetRequiredService<IJobRunLoggerFactory>().CreateJobRunLogger(jobRunParams.JobRunId);
        // Disposed when RunAsync returns or throws, which is after the notifications have been
        // sent. Objects registered anywhere in the run are deleted then.
        using var temporaryObjects = TemporaryObjects = ServiceProvider.GetRequiredService<ITemporaryObjectsHandler>().BeginScope();
        Tracer = (TTracer)ServiceProvider.GetRequiredService<IJobRunTracerFactory>().CreateJobRunTracer(jobSettings.JobType);
        // A job without an id is traced with an empty job id.
        JobRun = (TJobRun)await Tracer.TraceJobRunStartedAsync(jobSettings.JobId ?? string.Empty, jobRunParams.JobRunId, DateTime.UtcNow, jobRunParams.StartMode, cancellationToken).ConfigureAwait(false);

        // The name falls back to the job id, then to the settings file name without its extension,
        // then to an empty string. For example, a file nightly.json with no name or id gives
        // "nightly". A null path gives null and so reaches the empty string.
        string jobName = JobName = jobSettings.JobName ?? jobSettings.JobId ?? Path.GetFileNameWithoutExtension(jobRunParams.JobSettingsFilePath) ?? string.Empty;
        await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "JobBeginI2", ("job-name", jobName), ("file", jobRunParams.JobSettingsFilePath ?? string.Empty), cancellationToken).ConfigureAwait(false);
        // Builds the variables for the job-level scripts. Before the work has run, isSuccess is
        // null, which becomes "-1".
        Dictionary<string, string> JobVariables(bool? isSuccess) => new()
        {
            [JobEnvironment.Vars.JobStartMode_VarName] = JobEnvironment.Vars.ToParameterValue(jobRunParams.StartMode),
            [JobEnvironment.Vars.JobRunSuccess_VarName] = ToVariableValue(isSuccess),
        };
        try
        {
            // The job's own work runs only when every after-job-started handler passed or may
            // continue on error. The before-job-finished handlers run either way.
            if (await RunEventHandlersAsync(jobSettings.AfterJobStartedEventHandlers, null, null, JobVariables(null), TraceJobEventHandlerStartedAsync, TraceJobEventHandlerFinishedAsync, cancellationToken).ConfigureAwait(false))
            {
                await DoRunAsync(jobSettings, jobRunParams, cancellationToken).ConfigureAwait(false);
            }
            // The success value passed to these handlers is computed before the run is traced as
            // finished.
            await RunEventHandlersAsync(jobSettings.BeforeJobFinishedEventHandlers, null, null, JobVariables(IsJobRunSuccess()), TraceJobEventHandlerStartedAsync, TraceJobEventHandlerFinishedAsync, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e.IsCancellationException(cancellationToken))
        {
            // Uses CancellationToken.None so the end of the run and the log line are still written
            // even though the token is already cancelled.
            await Tracer.TraceJobRunFinishedAsync(JobRun, DateTime.UtcNow, false, CancellationToken.None).ConfigureAwait(false);
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Warning, "JobCancelledI2", ("job-name", jobName), ("user", CommandHandler.GetUserName()), CancellationToken.None).ConfigureAwait(false);
            // Rethrowing skips the end-of-job log line and the notifications below.
            throw;
        }
        catch (Exception e)
        {
            // Any other exception stops the job's work but not the run: the run is marked failed,
            // then still traced as finished and notified.
            HasErrors = true;
            Logger.LogError(e, "Job \"{jobName}\" interrupted.", jobName);
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "JobEndE3", ("job-name", jobName), ("error", e.Message), cancellationToken).ConfigureAwait(false);
        }

        // Passes false when HasErrors is set and null otherwise, so only HasErrors forces a
        // failure at this point. The value read back from JobRun.IsSuccess decides the rest.
        await Tracer.TraceJobRunFinishedAsync(JobRun, DateTime.UtcNow, HasErrors ? false : null, cancellationToken).ConfigureAwait(false);
        // Both null and false count as failure here.
        bool isSuccess = JobRun.IsSuccess == true;
        await JobRunLogger.WriteAsync(isSuccess ? JobRunLogLevelEnum.Info : JobRunLogLevelEnum.Error, "JobEndI2", ("job-name", jobName), ("result", isSuccess ? "Success" : "Failure"), cancellationToken).ConfigureAwait(false);

        // The job-run notifications (success_notification / failure_notification) are sent here.
        await SendNotificationsAsync(jobSettings, jobRunParams, isSuccess, cancellationToken).ConfigureAwait(false);

        return JobRun;
    }

    /// <summary>
    /// A success value of the scripts' environment variables (<see cref="JobEnvironment.Vars"/>): -1 (undefined), 0 or 1.
    /// </summary>
    protected static string ToVariableValue(bool? value) => value is bool isSuccess ? JobEnvironment.Vars.ToParameterValue(isSuccess).ToString() : "-1";

    /// <summary>
    /// HasErrors wins over the trace. A run of any trace type not listed here counts as a failure.
    /// </summary>
    private bool IsJobRunSuccess() => !HasErrors && JobRun switch
    {
        IBackupJobRunTraceInfo jobRun => jobRun.IsAllFinishedSuccessfully(),
        IRestoreJobRunTraceInfo jobRun => jobRun.IsAllFinishedSuccessfully(),
        IMaintenanceJobRunTraceInfo jobRun => jobRun.IsAllFinishedSuccessfully(),
        _ => false,
    };

    /// <summary>
    /// Ties the generic handler tracing to the job-level trace record. Backup objects use their own
    /// pair of functions instead.
    /// </summary>
    private Task<IJobEventHandlerTraceInfo> TraceJobEventHandlerStartedAsync(IEventHandlerSettings eventHandler, CancellationToken cancellationToken) =>
        Tracer.TraceEventHandlerStartedAsync(JobRun, eventHandler.EventType, eventHandler.EventHandlerType, DateTime.UtcNow, cancellationToken);

    private Task TraceJobEventHandlerFinishedAsync(IJobEventHandlerTraceInfo traceInfo, bool isSuccess, CancellationToken cancellationToken) =>
        Tracer.TraceEventHandlerFinishedAsync(traceInfo, DateTime.UtcNow, isSuccess, cancellationToken);

    /// <summary>
    /// Runs the event handlers one after another, each traced; a shell script gets the event's <paramref name="variables"/>. A handler
    /// that fails without <c>continue_on_error</c> stops the rest and gives false; with <c>continue_on_error</c> its failure is logged
    /// and traced as no failure of the run.
    /// </summary>
    protected async Task<bool> RunEventHandlersAsync<TTraceInfo>(IEnumerable<IEventHandlerSettings> eventHandlers, ISourceObjectsHandler? sourceHandler, string? sourceName,
        IDictionary<string, string> variables,
        Func<IEventHandlerSettings, CancellationToken, Task<TTraceInfo>> traceStartedAsync, Func<TTraceInfo, bool, CancellationToken, Task> traceFinishedAsync,
        CancellationToken cancellationToken)
    {
        foreach (var eventHandler in eventHandlers)
        {
            var traceInfo = await traceStartedAsync(eventHandler, cancellationToken).ConfigureAwait(false);
            bool isSuccess = await ExecuteEventHandlerAsync(eventHandler, sourceHandler, sourceName, variables, cancellationToken).ConfigureAwait(false);
            // A failure under continue_on_error is traced as a success, so it does not fail the
            // run.
            await traceFinishedAsync(traceInfo, isSuccess || eventHandler.ContinueOnError, cancellationToken).ConfigureAwait(false);
            // Stops at the first failure without continue_on_error, and the handlers after it are
            // neither run nor traced. For example, with A failing under continue_on_error, B
            // failing without it, and C after them, A is traced as a success, B as a failure, C
            // does not run, and the result is false.
            if (!isSuccess && !eventHandler.ContinueOnError)
            {
                return false;
            }
        }
        // An empty handler list counts as a success.
        return true;
    }

    /// <summary>
    /// Only AbstractSourceScriptEventHandlerSettings supplies a timeout. A non-null timeout chooses
    /// the source-script path; every other handler runs as a shell script.
    /// </summary>
    private Task<bool> ExecuteEventHandlerAsync(IEventHandlerSettings eventHandler, ISourceObjectsHandler? sourceHandler, string? sourceName, IDictionary<string, string> variables,
        CancellationToken cancellationToken) =>
        ExecuteScriptAsync(eventHandler.Text, (eventHandler as AbstractSourceScriptEventHandlerSettings)?.Timeout, eventHandler.ContinueOnError,
            JobRunLoggerUtils.ToEnumDisplayNameParameterValue(eventHandler.EventType), sourceHandler, sourceName, variables, cancellationToken);

    /// <summary>
    /// Runs a shell script, or, given a timeout (seconds, 0 = none), a script of the source (e.g. SQL) on its handler; logs it and
    /// gives false when it fails (an error, or a warning with <paramref name="continueOnError"/>).
    /// </summary>
    protected async Task<bool> ExecuteScriptAsync(string text, int? sourceScriptTimeout, bool continueOnError, string operation, ISourceObjectsHandler? sourceHandler, string? sourceName,
        IDictionary<string, string>? variables, CancellationToken cancellationToken)
    {
        try
        {
            // Whether a timeout is present, not its value, chooses between a source script and a
            // shell script.
            if (sourceScriptTimeout is int timeout)
            {
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ExecutingSourceScriptI3", ("source-name", sourceName ?? string.Empty),
                    ("event", operation), ("text", text),
                    ("timeout", timeout.ToParameterValue()), cancellationToken).ConfigureAwait(false);
                // A source script runs on the handler that the caller passed in.
                var result = await sourceHandler!.ExecuteScriptAsync(new SourceScript(text, timeout), new ScriptExecuteContext { JobRunLogger = JobRunLogger }, cancellationToken).ConfigureAwait(false);
                // Only Error counts as failure; any other result is logged as executed. The throw
                // sends the error through the same catch logging that shell failures use.
                if (result == SourceScriptExecuteResultEnum.Error)
                {
                    throw new InvalidOperationException(result.ToString());
                }
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "SourceScriptExecutedI3", ("text", text), ("result", result.ToString()), cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ExecutingShellScriptI2", ("text", text), ("timeout", "none"), cancellationToken).ConfigureAwait(false);
                // Each output line of the script is written to the job-run log as it arrives.
                var commandContext = new CommandContext(Logger)
                {
                    OutputDataReceivedAsync = (_, line, ct) => JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ScriptOutputI1", ("name", "shell"), ("text", line), ct),
                };
                // A null variables map becomes an empty environment dictionary.
                await CommandHandler.ExecuteCommandAsync(new CommandInfo(text) { EnvironmentVariables = variables ?? new Dictionary<string, string>() }, commandContext, cancellationToken).ConfigureAwait(false);
                // Exit code 0 is logged without checking, so a failing command is reported only if
                // this call throws.
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ShellScriptExecutedI2", ("text", text), ("exit-code", 0.ToParameterValue()), cancellationToken).ConfigureAwait(false);
            }
            return true;
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            // Logs Warning when continueOnError is set and Error otherwise. Either way the method
            // returns false and leaves it to the caller whether to stop.
            Logger.LogWarning(e, "Script failed: {text}", text);
            await JobRunLogger.WriteAsync(continueOnError ? JobRunLogLevelEnum.Warning : JobRunLogLevelEnum.Error,
                sourceScriptTimeout != null ? "SourceScriptFailedE3" : "ShellScriptFailedE2", ("text", text), ("error", e.Message), cancellationToken).ConfigureAwait(false);
            return false;
        }
    }
}
