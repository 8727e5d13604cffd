/*
 * Holds the settings, working folder and temporary-object handler shared by PostgreSQL CLI
 * commands, and keeps an SSH tunnel open while the connection is open if one is configured.
 * OpenAsync and CloseAsync check the state both before and after taking a one-slot semaphore, so
 * concurrent callers open or close the tunnel only once. Opening a tunnel replaces Settings with a
 * copy aimed at the tunnel's local end, and later commands read that copy. The server version
 * record is fetched once by a SQL query and then cached. Disposal closes the connection and logs
 * failures instead of throwing them.
 */
using Tortevik.Common;
using Tortevik.Ssh.Common;
using Tortevik.SqlBak3.App.Source.PgSql.Data;
using Tortevik.TemporaryObjects;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;

internal class PgSqlConnection : IAsyncDisposable
{
    /// <summary>
    /// Single-entry lock that serializes OpenAsync and CloseAsync.
    /// </summary>
    private readonly SemaphoreSlim _syncRoot = new(1, 1);
    private readonly ISshTunnelManager? _sshTunnelManager;
    private IDisposable? _sshTunnel;
    private readonly ILogger? _logger;
    private PgSqlVersionRecord? _pgSqlVersionRecord;
    public PgSqlConnection(IPgSqlSettings settings, string workingFolder, ITemporaryObjectsHandler temporaryObjectsHandler, ISshTunnelManager? sshTunnelManager, ILogger? logger)
    {
        Settings = settings;
        WorkingFolder = workingFolder;
        TemporaryObjectsHandler = temporaryObjectsHandler;
        _sshTunnelManager = sshTunnelManager;
        _logger = logger;
    }

    public IPgSqlSettings Settings { get; private set; }
    public string WorkingFolder { get; }
    public bool IsOpened { get; private set; }

    public ITemporaryObjectsHandler TemporaryObjectsHandler { get; }

    internal bool UseDefaultSourceBinaryFolderOnly { get; set; }

    public async Task OpenAsync(CancellationToken cancellationToken = default)
    {
        // Fast path without the lock; the state is checked again after the lock is taken, since
        // another caller may have opened it meanwhile.
        if (IsOpened)
        {
            _logger?.LogDebug("Do not need to initialize the PostgreSQL CLI connection. It's already initialized.");
            return;
        }

        _logger?.LogDebug("Initialize the PostgreSQL CLI connection.");
        await _syncRoot.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (IsOpened)
            {
                _logger?.LogDebug("Do not need to initialize the PostgreSQL CLI connection. It's already initialized.");
                return;
            }

            await OpenSshTunnelAsync(cancellationToken).ConfigureAwait(false);
            IsOpened = true;
            _logger?.LogDebug("PostgreSQL CLI connection opened.");
        }
        catch
        {
            // A failed open leaves no tunnel behind. The exception still propagates, and the
            // semaphore is released in finally.
            CloseSshTunnel();
            throw;
        }
        finally
        {
            _syncRoot.Release();
        }
    }

    public async Task CloseAsync(CancellationToken cancellationToken = default)
    {
        if (IsOpened)
        {
            _logger?.LogDebug("Close PostgreSQL CLI connection.");
            // The token only cancels the wait for the lock; once the lock is held, closing runs to
            // completion.
            await _syncRoot.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (IsOpened)
                {
                    _logger?.LogDebug("Close PostgreSQL CLI connection.");
                    CloseSshTunnel();
                    IsOpened = false;
                    _logger?.LogDebug("PostgreSQL CLI connection closed.");
                }
                else
                {
                    _logger?.LogDebug("Do not need to close the PostgreSQL CLI connection. It's not opened.");
                }
            }
            finally
            {
                _syncRoot.Release();
            }
        }
        else
        {
            _logger?.LogDebug("Do not need to close the PostgreSQL CLI connection. It's not opened.");
        }
    }

    private async Task<bool> OpenSshTunnelAsync(CancellationToken cancellationToken)
    {
        // Without tunnel settings the programs connect directly, and opening still succeeds.
        if (Settings.SshTunnelSettings is null) return false;

        if (_sshTunnelManager is null) throw new DevException("Can't establish SSH tunnel connection. SSH tunnel manager is not set.");

        _logger?.LogDebug("Establishing SSH tunnel connection.");
        (_sshTunnel, var localPort) = await _sshTunnelManager.CreateOutgoingTunnelAsync(Settings.SshTunnelSettings, cancellationToken).ConfigureAwait(false);
        Settings = new PgSqlObjectsHandler.PgSqlSourceSettings(Settings) { Host = "127.0.0.1", Port = localPort }; // the programs connect to the tunnel's local end
        _logger?.LogDebug("SSH tunnel connection established.");
        return true;
    }

    private bool CloseSshTunnel()
    {
        if (_sshTunnel is null) return false;

        _logger?.LogDebug("Closing SSH tunnel connection.");
        // The field is cleared before Dispose, so a second call finds null and returns false
        // instead of disposing again.
        Interlocked.Exchange(ref _sshTunnel, null)?.Dispose();
        _logger?.LogDebug("SSH tunnel connection closed.");
        return true;
    }

    [SuppressMessage("Microsoft.Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "<Pending>")]
    internal async Task<PgSqlVersionRecord> GetPgSqlVersionRecordAsync(CancellationToken cancellationToken)
    {
        // Runs SELECT version() through PgSqlCommand on this connection and keeps the first row
        // for later calls. No row raises DevException.
        if (_pgSqlVersionRecord is null)
        {
            var command = new Command.PgSqlCommand(this, "SELECT version() AS Version;", _logger);
            _pgSqlVersionRecord = await command.SelectAsync<PgSqlVersionRecord>().FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false) ??
                                  throw new DevException("Failed to get PostgreSQL version information: response is null.");
        }

        return _pgSqlVersionRecord;
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsync(true).ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    private async Task DisposeAsync(bool disposing)
    {
        if (disposing)
        {
            try
            {
                // Exceptions from closing are logged and swallowed so that disposal itself does
                // not throw.
                await CloseAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger?.LogError(e, "Failed to dispose PostgreSql CLI connection.");
            }
        }
    }
}
