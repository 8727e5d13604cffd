/*
 * Common trace record: a required start time, plus finish time and success that stay null until
 * set internally.
 */
namespace Tortevik.SqlBak3.App.JobRunTracer;

internal abstract class AbstractTraceInfo : ITraceInfo, IHasTraceId
{
    public virtual string TraceId => string.Empty;

    public required DateTime StartedAt { get; init; }

    public DateTime? FinishedAt { get; internal set; }

    public bool? IsSuccess { get; internal set; }
}
