/*
 * Ordered string parameters of a log record, reachable by key or by byte position.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

public interface IJobRunLogParameterCollection
{
    IEnumerator<KeyValuePair<string, string>> GetEnumerator();

    string this[string key] { get; set; }

    string this[byte index] { get; set; }

    int Count { get; }
}
