/*
 * Implements the shared bookkeeping for tracing a job run: its start and finish, the notifications
 * it enqueues and the event handlers it runs. Each public method first checks state through
 * JobRunTracerUtils and then calls a protected Do method. The abstract Do methods load, start and
 * finish a run and come from the job-specific tracer. The virtual ones write timestamps and
 * outcomes onto the internal trace info classes. The trace info returned by a start method is what
 * later calls take, and the default Do methods accept only the library's internal concrete types.
 */
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
using Tortevik.SqlBak3.App.JobRunTracer.Notification;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Jobs.Ext;
using Tortevik.SqlBak3.Common.Notification;

namespace Tortevik.SqlBak3.App.JobRunTracer;

public abstract class AbstractJobRunTracer : IJobRunTracer
{
    /// <summary>
    /// Logger is kept for derived tracers; the base class itself never writes to it.
    /// </summary>
    protected AbstractJobRunTracer(ILogger logger)
    {
        Logger = logger;
    }

    protected ILogger Logger { get; }

    /// <summary>
    /// Returns the trace info of an existing run by id, delegating entirely to the derived loader
    /// with no state checks here.
    /// </summary>
    public Task<IJobRunTraceInfo> LoadJobRunTraceInfoAsync(
        string jobRunId,
        CancellationToken cancellationToken = default)
    {
        return DoLoadJobRunTraceInfoAsync(jobRunId, cancellationToken);
    }

    protected abstract Task<IJobRunTraceInfo> DoLoadJobRunTraceInfoAsync(
        string jobRunId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Opens a run; the returned trace info is the object every later Trace call for this run must
    /// receive.
    /// </summary>
    public Task<IJobRunTraceInfo> TraceJobRunStartedAsync(
        string jobId,
        string jobRunId,
        DateTime startedAt,
        JobStartModeEnum startMode,
        CancellationToken cancellationToken = default)
    {
        return DoTraceJobRunStartedAsync(
            jobId,
            jobRunId,
            startedAt,
            startMode,
            cancellationToken);
    }

    protected abstract Task<IJobRunTraceInfo> DoTraceJobRunStartedAsync(
        string jobId,
        string jobRunId,
        DateTime startedAt,
        JobStartModeEnum startMode,
        CancellationToken cancellationToken);

    /// <summary>
    /// Closes a run. With isSuccess false, open handlers are first closed as failed at finishedAt.
    /// With null, IsJobCompletedSuccessfully decides the outcome, and true is passed through. For
    /// example, a run with one handler still open and isSuccess false ends with that handler's
    /// IsSuccess false and its FinishedAt equal to the run's.
    /// </summary>
    public async Task TraceJobRunFinishedAsync(
        IJobRunTraceInfo jobRunTraceInfo,
        DateTime finishedAt,
        bool? isSuccess = null,
        CancellationToken cancellationToken = default)
    {
        // Finishing a run twice throws here, before anything is written.
        JobRunTracerUtils.EnsureNotFinished(jobRunTraceInfo);

        if (isSuccess == false)
        {
            // Runs before EnsureJobComleted so the derived check already sees the open handlers
            // closed as failed.
            await FinishAllUpcompletedAsFailedAsync(
                jobRunTraceInfo,
                finishedAt,
                cancellationToken)
                .ConfigureAwait(false);
        }

        // Called for every outcome, including an explicit true, so the derived precondition
        // applies even when the caller asserts success.
        EnsureJobComleted(jobRunTraceInfo);

        if (isSuccess == null)
        {
            var isSuccessInternal = IsJobCompletedSuccessfully(jobRunTraceInfo);
            isSuccess = isSuccessInternal;
        }

        // isSuccess cannot be null here because the null case was filled in just above.
        await DoTraceJobRunFinishedAsync(jobRunTraceInfo, finishedAt, isSuccess.Value, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Only unfinished handlers are touched, and already finished ones keep their own outcome.
    /// Nothing happens at all if the run itself is already finished.
    /// </summary>
    protected virtual async Task FinishAllUpcompletedAsFailedAsync(
        IJobRunTraceInfo jobRunTraceInfo,
        DateTime finishedAt,
        CancellationToken cancellationToken)
    {
        if (!JobRunTracerUtils.IsFinished(jobRunTraceInfo))
        {
            foreach (var eventHandler in jobRunTraceInfo.EventHandlers)
            {
                if (!JobRunTracerUtils.IsFinished(eventHandler))
                {
                    await TraceEventHandlerFinishedAsync(eventHandler, finishedAt, false, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Derived precondition before a run is recorded as finished; since it returns nothing, it can
    /// only reject by throwing.
    /// </summary>
    protected abstract void EnsureJobComleted(IJobRunTraceInfo jobRunTraceInfo);

    protected abstract bool IsJobCompletedSuccessfully(IJobRunTraceInfo jobRunTraceInfo);

    protected abstract Task DoTraceJobRunFinishedAsync(
        IJobRunTraceInfo jobRunTraceInfo,
        DateTime finishedAt,
        bool isSuccess,
        CancellationToken cancellationToken);

    /// <summary>
    /// Rejects a second notification with the same type, channel id and recipient on this run, so
    /// enqueuing that triple twice throws DevException on the second call. Recipients are compared
    /// with object Equals, and only entries already in Notifications count.
    /// </summary>
    public Task<INotificationTraceInfo> TraceNotificationEnqueuedAsync(
        IJobRunTraceInfo jobRunTraceInfo,
        NotificationTypeEnum notificationType,
        string uniqueChannelId,
        INotificationRecipient recipient,
        DateTime enqueuedAt,
        CancellationToken cancellationToken = default)
    {
        var isEnqueued = jobRunTraceInfo.Notifications
            .Where(p => p.NotificationType == notificationType)
            .Where(p => p.NotificationChannelId == uniqueChannelId)
            .Where(p => Equals(p.Recipient, recipient))
            .Any();

        if (isEnqueued)
        {
            throw new DevException("Notification already enqueued.");
        }

        return DoTraceNotificationEnqueuedAsync(
            jobRunTraceInfo,
            notificationType,
            uniqueChannelId,
            recipient,
            enqueuedAt,
            cancellationToken);
    }

    /// <summary>
    /// The default builds a NotificationTraceInfo bound to the run through its constructor and
    /// completes synchronously; derived tracers may override it.
    /// </summary>
    protected virtual Task<INotificationTraceInfo> DoTraceNotificationEnqueuedAsync(
        IJobRunTraceInfo jobRunTraceInfo,
        NotificationTypeEnum notificationType,
        string uniqueChannelId,
        INotificationRecipient recipient,
        DateTime enqueuedAt,
        CancellationToken cancellationToken)
    {
        // Run infos that are not this library's JobRunTraceInfo subclasses are rejected with
        // ArgumentException.
        var jobRunTraceInfoInternal = jobRunTraceInfo as JobRunTraceInfo
            ?? throw new ArgumentException($"Expected {typeof(JobRunTraceInfo)}.", nameof(jobRunTraceInfo));

        var notificationTraceInfo = new NotificationTraceInfo(jobRunTraceInfoInternal)
        {
            NotificationChannelId = uniqueChannelId,
            NotificationType = notificationType,
            EnqueuedAt = enqueuedAt,
            Recipient = recipient,
        };

        return Task.FromResult<INotificationTraceInfo>(notificationTraceInfo);
    }

    /// <summary>
    /// A notification may be started only once.
    /// </summary>
    public Task TraceNotificationStartedAsync(
        INotificationTraceInfo notificationTraceInfo,
        DateTime startedAt,
        CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotStarted(notificationTraceInfo);

        return DoTraceNotificationStartedAsync(
            notificationTraceInfo,
            startedAt,
            cancellationToken);
    }

    protected virtual Task DoTraceNotificationStartedAsync(
        INotificationTraceInfo notificationTraceInfo,
        DateTime startedAt,
        CancellationToken cancellationToken)
    {
        var notificationTraceInfoInternal = notificationTraceInfo as NotificationTraceInfo
            ?? throw new ArgumentException($"Expected {typeof(NotificationTraceInfo)}.", nameof(notificationTraceInfo));

        notificationTraceInfoInternal.StartedAt = startedAt;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Requires a started and unfinished notification, so the order is enqueue, then start, then
    /// finish exactly once.
    /// </summary>
    public Task TraceNotificationFinishedAsync(
        INotificationTraceInfo notificationTraceInfo,
        DateTime finishedAt,
        bool isSuccess,
        string? errorMessage = null,
        CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureStarted(notificationTraceInfo);
        JobRunTracerUtils.EnsureNotFinished(notificationTraceInfo);

        return DoTraceNotificationFinishedAsync(
            notificationTraceInfo,
            finishedAt,
            isSuccess,
            errorMessage,
            cancellationToken);
    }

    protected virtual Task DoTraceNotificationFinishedAsync(
        INotificationTraceInfo notificationTraceInfo,
        DateTime finishedAt,
        bool isSuccess,
        string? errorMessage,
        CancellationToken cancellationToken)
    {
        var notificationTraceInfoInternal = notificationTraceInfo as NotificationTraceInfo
            ?? throw new ArgumentException($"Expected {typeof(NotificationTraceInfo)}.", nameof(notificationTraceInfo));

        notificationTraceInfoInternal.FinishedAt = finishedAt;
        notificationTraceInfoInternal.IsSuccess = isSuccess;
        // The error message is stored as given, whatever isSuccess is.
        notificationTraceInfoInternal.ErrorMessage = errorMessage;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handlers can be added only to an unfinished run, and only for event types that IsJobEvent
    /// accepts; any other type throws DevException.
    /// </summary>
    public Task<IJobEventHandlerTraceInfo> TraceEventHandlerStartedAsync(
        IJobRunTraceInfo jobRunTraceInfo,
        JobRunEventTypeEnum eventType,
        EventHandlerTypeEnum eventHandlerType,
        DateTime startedAt,
        CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(jobRunTraceInfo);

        if (!eventType.IsJobEvent())
        {
            throw new DevException($"Uncompatible event type \"{eventType}\".");
        }

        return DoTraceEventHandlerStartedAsync(
            jobRunTraceInfo,
            eventType,
            eventHandlerType,
            startedAt,
            cancellationToken);
    }

    protected virtual Task<IJobEventHandlerTraceInfo> DoTraceEventHandlerStartedAsync(
        IJobRunTraceInfo jobRunTraceInfo,
        JobRunEventTypeEnum eventType,
        EventHandlerTypeEnum eventHandlerType,
        DateTime startedAt,
        CancellationToken cancellationToken)
    {
        var jobRunTraceInfoInternal = jobRunTraceInfo as JobRunTraceInfo
            ?? throw new ArgumentException($"Expected {typeof(JobRunTraceInfo)}.", nameof(jobRunTraceInfo));

        // StartedAt is set at creation, so a handler trace counts as started as soon as it exists.
        var eventHandlerTraceInfo = new JobEventHandlerTraceInfo(jobRunTraceInfoInternal)
        {
            EventType = eventType,
            EventHandlerType=eventHandlerType,
            StartedAt = startedAt,
        };

        return Task.FromResult<IJobEventHandlerTraceInfo>(eventHandlerTraceInfo);
    }

    /// <summary>
    /// Unlike notifications there is no started check, because a handler's StartedAt is set when it
    /// is created.
    /// </summary>
    public Task TraceEventHandlerFinishedAsync(
        IJobEventHandlerTraceInfo eventHandlerTraceInfo,
        DateTime finishedAt,
        bool isSuccess,
        CancellationToken cancellationToken = default)
    {
        JobRunTracerUtils.EnsureNotFinished(eventHandlerTraceInfo);

        return DoTraceEventHandlerFinishedAsync(
            eventHandlerTraceInfo,
            finishedAt,
            isSuccess,
            cancellationToken);
    }

    /// <summary>
    /// The default records the finish time and outcome on the internal JobEventHandlerTraceInfo.
    /// </summary>
    protected virtual Task DoTraceEventHandlerFinishedAsync(
        IJobEventHandlerTraceInfo eventHandlerTraceInfo,
        DateTime finishedAt,
        bool isSuccess,
        CancellationToken cancellationToken)
    {
        var eventHandlerTraceInfoInternal = eventHandlerTraceInfo as JobEventHandlerTraceInfo
            ?? throw new ArgumentException($"Expected {typeof(JobEventHandlerTraceInfo)}.", nameof(eventHandlerTraceInfo));

        eventHandlerTraceInfoInternal.FinishedAt = finishedAt;
        eventHandlerTraceInfoInternal.IsSuccess = isSuccess;

        return Task.CompletedTask;
    }
}
