/*
 * Supplies a new unique id string for each log record.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger
{
    public interface IJobRunLogRecordIdGenerator
    {
        string GetLogRecordUniqueId();
    }
}
