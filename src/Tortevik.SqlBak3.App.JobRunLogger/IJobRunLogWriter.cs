/*
 * Asynchronous, cancellable sink that receives one log record per call.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

public interface IJobRunLogWriter
{
    Task WriteAsync(IJobRunLogRecord logRecord, CancellationToken cancellationToken = default);
}
