using Tortevik.SqlBak3.App.JobRunTracer;

namespace Tortevik.SqlBak3.App.Job.Common;

/// <summary>
/// Runs one job; the returned trace tells how the run went.
/// </summary>
public interface IJobRunner
{
    Task<IJobRunTraceInfo> RunAsync(IJobSettings jobSettings, IJobRunParams jobRunParams, CancellationToken cancellationToken = default);
}
