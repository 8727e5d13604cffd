/*
 * Common timing and outcome fields; FinishedAt and IsSuccess are nullable for unfinished items.
 */
using System;

namespace Tortevik.SqlBak3.App.JobRunTracer;

public interface ITraceInfo : IHasTraceId
{
    DateTime StartedAt { get; }

    DateTime? FinishedAt { get; }

    Boolean? IsSuccess { get; }
}
