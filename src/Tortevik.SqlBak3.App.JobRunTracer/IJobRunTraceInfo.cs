/*
 * Generic view of one job run's trace: which job and run it is, how it was started, and the
 * notification and event-handler records attached directly to the run.
 */
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
using Tortevik.SqlBak3.App.JobRunTracer.Notification;
using Tortevik.SqlBak3.Common.Jobs;
using System.Collections.Generic;

namespace Tortevik.SqlBak3.App.JobRunTracer;

public interface IJobRunTraceInfo : ITraceInfo
{
    string JobId { get; }

    string JobRunId { get; }

    JobStartModeEnum StartMode { get; }

    IEnumerable<INotificationTraceInfo> Notifications { get; }

    IEnumerable<IJobEventHandlerTraceInfo> EventHandlers { get; }
}
