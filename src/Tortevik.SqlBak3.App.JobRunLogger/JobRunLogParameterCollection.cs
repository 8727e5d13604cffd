/*
 * Keeps a record's parameters as an ordered list of unique string keys and values, capped at 256
 * entries so every position fits in a byte. All reads and writes lock the list, and keyed lookup
 * is a linear, case-sensitive scan. Entries are added only at construction or through the internal
 * Add and Insert; the public indexers only replace values of existing entries.
 */
using Tortevik.Common;

namespace Tortevik.SqlBak3.App.JobRunLogger;

public sealed class JobRunLogParameterCollection : IJobRunLogParameterCollection
{
    private readonly List<KeyValuePair<string, string>> _internal;

    public JobRunLogParameterCollection(IEnumerable<KeyValuePair<string, string>> parameters)
    {
        _internal = [];
        // A null sequence leaves the collection empty; a duplicate key throws from Insert.
        if (parameters != null)
        {
            foreach (var parameter in parameters)
            {
                this.Add(parameter);
            }
        }
    }

    public JobRunLogParameterCollection(IEnumerable<(string key, string value)>? parameters) : this(parameters?
        .Select(p => new KeyValuePair<string, string>(p.key, p.value))) { }

    public int Count => _internal.Count;

    public string this[string key]
    {
        get
        {
            lock (_internal)
            {
                if (!this.TryGetItemIndex(key, out int index))
                    throw new KeyNotFoundException($"The given key '{key}' is not present in the collection.");

                return _internal[index].Value;
            }
        }
        // Replaces a value only; an absent key throws instead of adding an entry.
        set
        {
            lock (_internal)
            {
                if (this.TryGetItemIndex(key, out int index))
                {
                    _internal[index] = new KeyValuePair<string, string>(key, value);
                }
                else
                {
                    throw new KeyNotFoundException($"The given key '{key}' is not present in the collection.");
                }
            }
        }
    }

    /// <summary>
    /// A position at or past Count throws from the underlying list.
    /// </summary>
    public string this[byte index]
    {
        get
        {
            lock (_internal)
            {
                return _internal[index].Value;
            }
        }
        set
        {
            lock (_internal)
            {
                var item = _internal[index];
                _internal[index] = new KeyValuePair<string, string>(item.Key, value);
            }
        }
    }

    private void CheckOverflow()
    {
        // Checked before inserting, so a list of 255 entries still accepts one more (reaching 256)
        // and the next add throws; this also keeps Add's byte cast from wrapping 256 to 0.
        if (_internal.Count > byte.MaxValue)
        {
            throw new DevException($"The maximum number of collection elements is {byte.MaxValue + 1}.");
        }
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
    {
        List<KeyValuePair<string, string>> currentSnapshot;
        lock (_internal)
        {
            // Enumeration walks this copy, so concurrent changes do not disturb it.
            currentSnapshot = new List<KeyValuePair<string, string>>(_internal);
        }

        return currentSnapshot.GetEnumerator();
    }

    /// <summary>
    /// Callers already hold the lock; the scan stops at the first matching key.
    /// </summary>
    private bool TryGetItemIndex(string key, out int result)
    {
        result = -1;
        for (int i = 0; (i < _internal.Count && result < 0); i++)
        {
            if (_internal[i].Key.Equals(key))
                result = i;
        }

        return result >= 0;
    }

    internal byte Insert(byte index, KeyValuePair<string, string> item)
    {
        lock (_internal)
        {
            if (TryGetItemIndex(item.Key, out _))
            {
                throw new InvalidOperationException($"Item with given key '{item.Key}' already present in the collection.");
            }

            this.CheckOverflow();
            // Inserting shifts later entries up by one position; an index above Count throws.
            _internal.Insert(index, item);
        }

        return index;
    }

    internal byte Add(KeyValuePair<string, string> item)
    {
        lock (_internal)
        {
            this.CheckOverflow();
            return this.Insert((byte)_internal.Count, item);
        }
    }
}
