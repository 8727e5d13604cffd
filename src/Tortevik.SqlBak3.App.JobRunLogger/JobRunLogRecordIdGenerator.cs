/*
 * Adapts a delegate to the id generator interface; every id request calls it, so uniqueness rests
 * on the delegate.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

internal class JobRunLogRecordIdGenerator : IJobRunLogRecordIdGenerator
{
    private readonly Func<string> _idGenerator;

    public JobRunLogRecordIdGenerator(Func<string> idGenerator)
    {
        _idGenerator = idGenerator;
    }

    public string GetLogRecordUniqueId() => _idGenerator();
}
