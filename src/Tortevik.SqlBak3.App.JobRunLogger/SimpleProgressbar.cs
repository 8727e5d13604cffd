/*
 * Reports progress by overwriting one parameter of a single log record and sending the whole
 * record to the logger again on each change. Callers can serialize updates through LockAsync,
 * which waits on a lazily created one-slot semaphore and returns a token whose Dispose releases
 * it. Dispose clears the logger, record and semaphore; afterwards setting a value or taking the
 * lock throws ObjectDisposedException and LogRecord returns null.
 */
namespace Tortevik.SqlBak3.App.JobRunLogger;

internal sealed class SimpleProgressbar : IProgressBar, IDisposable
{
    private readonly string _valueParameterKey;
    private bool _disposed;
    private readonly object _lock = new();
    private IJobRunLogger? _jobRunLogger;
    private IJobRunLogRecord? _logRecord;
    /// <summary>
    /// Created on the first lock request and disposed with the progress bar.
    /// </summary>
    private SemaphoreSlim? _progressLock;

    internal SimpleProgressbar(IJobRunLogger jobRunLogger, IJobRunLogRecord logRecord, string valueParameterKey)
    {
        _jobRunLogger = jobRunLogger;
        _logRecord = logRecord;
        _valueParameterKey = valueParameterKey;
    }

    public IJobRunLogRecord? LogRecord => _logRecord;

    private void EnsureNotDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }
    }

    /// <summary>
    /// Double-checked creation: the second disposal check inside the lock stops a semaphore being
    /// created after Dispose has cleared it.
    /// </summary>
    private SemaphoreSlim GetProgressLock()
    {
        this.EnsureNotDisposed();
        var lockObject = _progressLock;
        if (lockObject == null)
        {
            lock (_lock)
            {
                this.EnsureNotDisposed();
                lockObject = _progressLock ?? (_progressLock = new SemaphoreSlim(1, 1));
            }
        }

        return lockObject;
    }

    public Task SetValueAsync(int value, CancellationToken cancellationToken) => this.SetValueAsync(JobRunLoggerUtils.ToParameterValue(value), cancellationToken);
    /// <summary>
    /// Overwrites the value parameter in the shared record and resends the record; the key must
    /// already exist or the keyed setter throws. This method does not take the progress lock
    /// itself.
    /// </summary>
    public Task SetValueAsync(string value, CancellationToken cancellationToken)
    {
        this.EnsureNotDisposed();
        var jobRunLogger = _jobRunLogger!;
        var logRecord = _logRecord!;
        logRecord.Parameters[_valueParameterKey] = value;
        return jobRunLogger.WriteAsync(logRecord, cancellationToken);
    }

    private Task InternalLockAsync(CancellationToken cancellationToken) => this.GetProgressLock().WaitAsync(cancellationToken);
    private void InternalUnlock()
    {
        _progressLock?.Release();
    }

    public async Task<IDisposable> LockAsync(CancellationToken cancellationToken = default)
    {
        await this.InternalLockAsync(cancellationToken).ConfigureAwait(false);
        return new ProgressBarLocker(this);
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _logRecord = null;
                    _jobRunLogger = null;
                    // Exchange hands the semaphore to exactly one disposer, and a later release
                    // finds null and does nothing.
                    Interlocked.Exchange(ref _progressLock, null)?.Dispose();
                }
            }
        }

        GC.SuppressFinalize(this);
    }

    private class ProgressBarLocker : IDisposable
    {
        private readonly SimpleProgressbar _progressBar;

        public ProgressBarLocker(SimpleProgressbar progressbar)
        {
            _progressBar = progressbar;
        }

        public void Dispose()
        {
            // A release racing with Dispose may hit an already disposed semaphore; that exception
            // is swallowed.
            try
            {
                _progressBar.InternalUnlock();
            }
            catch (ObjectDisposedException) { }
        }
    }
}
