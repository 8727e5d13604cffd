/*
 * Gives trace records a string identifier, inherited through ITraceInfo.
 */
using System;

namespace Tortevik.SqlBak3.App.JobRunTracer;

public interface IHasTraceId
{
    String TraceId { get; }
}
