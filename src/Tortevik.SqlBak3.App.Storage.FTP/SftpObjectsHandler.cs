/*
 * Opens authenticated SFTP connections for the storage handler base class and keeps them alive
 * during transfers. DoConnectAsync builds a client, applies optional proxy settings, connects,
 * checks the server's MD5 key fingerprint against the configured one, and logs in by password or
 * private key. It closes and disposes the client when the fingerprint check or login fails. After
 * login it subscribes to state changes: entering Working starts a periodic keep-alive timer, and
 * Closed or Disconnected stops it, with the single _keepAliveTimer field swapped atomically.
 * CheckConnectionState rejects any client that is not Ready.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Storage.Ftp;
using Rebex.Net;
using Rebex.Security.Cryptography;

namespace Tortevik.SqlBak3.App.Storage.FTP;

/// <summary>
/// Settings arrive as IStorageSettings and are wrapped in SftpSettings by PrepareSettings;
/// DoConnectAsync casts _storageSettings to SftpSettings, so it relies on that wrapped instance
/// being the one stored.
/// </summary>
public sealed class SftpObjectsHandler : FtpObjectsHandlerBase<Sftp, SftpObjectsHandler.IStorageSettings>
{
    /// <summary>
    /// Holds the current keep-alive timer, if any; it is replaced or cleared with
    /// Interlocked.Exchange and the previous instance disposed, so a new timer does not leave the
    /// old one running.
    /// </summary>
    private System.Threading.Timer? _keepAliveTimer;

    public SftpObjectsHandler(IStorageSettings storageSettings, ILogger<SftpObjectsHandler> logger)
        : base(storageSettings, logger)
    {
    }

    /// <summary>
    /// Maps the configured proxy type one-to-one onto the Rebex enum; an unmapped value throws
    /// ArgumentOutOfRangeException, which aborts DoConnectAsync before it connects.
    /// </summary>
    private static ProxyType ToRebexFtpProxyType(SftpProxyTypeEnum sftpProxyType)
    {
        return sftpProxyType switch
        {
            SftpProxyTypeEnum.None => ProxyType.None,
            SftpProxyTypeEnum.Socks4 => ProxyType.Socks4,
            SftpProxyTypeEnum.Socks4a => ProxyType.Socks4a,
            SftpProxyTypeEnum.Socks5 => ProxyType.Socks5,
            SftpProxyTypeEnum.HttpConnect => ProxyType.HttpConnect,
            _ => throw new System.ArgumentOutOfRangeException(nameof(sftpProxyType)),
        };
    }

    /// <summary>
    /// Ntlm maps to Rebex's NtlmSspi; unmapped values throw as in ToRebexFtpProxyType.
    /// </summary>
    private static ProxyAuthentication ToRebexFtpProxyAuthentication(SftpProxyAuthenticationMethodEnum sftpProxyAuthentication)
    {
        return sftpProxyAuthentication switch
        {
            SftpProxyAuthenticationMethodEnum.Digest => ProxyAuthentication.Digest,
            SftpProxyAuthenticationMethodEnum.Basic => ProxyAuthentication.Basic,
            SftpProxyAuthenticationMethodEnum.Ntlm => ProxyAuthentication.NtlmSspi,
            _ => throw new System.ArgumentOutOfRangeException(nameof(sftpProxyAuthentication)),
        };
    }

    /// <summary>
    /// Timer callback; state is the Sftp client that was passed in when the timer was created.
    /// </summary>
    private void OnKeepAliveTimer(object? state)
    {
        if (state is Sftp sftpClient)
        {
            try
            {
                // A keep-alive is sent only while the client reports Ready; ticks in any other
                // state do nothing.
                if (sftpClient.State == SftpState.Ready)
                {
                    // Blocks the timer thread until the keep-alive completes, because Timer
                    // callbacks are synchronous.
                    sftpClient.KeepAliveAsync().GetAwaiter().GetResult();
                }
            }
            catch (System.Exception exception)
            {
                // Errors are logged and swallowed so that a failed keep-alive does not escape the
                // timer thread.
                Logger?.LogError(exception, "Failed to process keepalive.");
            }
        }
    }

    private void OnSftpStateChanged(object? sender, SftpStateChangedEventArgs eventArgs)
    {
        // Keep-alive handling is active only when an interval is configured.
        if (_storageSettings.KeepAliveDuringTransferInterval is not null)
        {
            // The period in seconds is clamped to at least 30: a setting of 10 gives 30 s, and 90
            // gives 90 s.
            System.TimeSpan keepAliveInterval = System.TimeSpan.FromSeconds(System.Math.Max(_storageSettings.KeepAliveDuringTransferInterval.Value, 30));

            switch (eventArgs.NewState)
            {
                case SftpState.Working:
                    // Starts a timer that fires at once and then every interval, with the client
                    // as state; any previous timer is disposed.
                    System.Threading.Interlocked.Exchange(ref _keepAliveTimer, new System.Threading.Timer(OnKeepAliveTimer, sender, System.TimeSpan.Zero, keepAliveInterval))?.Dispose();
                    break;
                case SftpState.Closed:
                case SftpState.Disconnected:
                    // Clears and disposes the timer when the connection ends; other state changes
                    // leave it running.
                    System.Threading.Interlocked.Exchange(ref _keepAliveTimer, null)?.Dispose();
                    break;
            }
        }
    }

    /// <summary>
    /// Wraps the caller's settings in SftpSettings, which copies their values and converts the
    /// proxy settings.
    /// </summary>
    protected override IStorageSettings PrepareSettings(IStorageSettings storageSettings)
        => new SftpSettings(storageSettings);

    protected override void CheckConnectionState(Sftp client)
    {
        SftpState clientState = client.State;
        // Only Ready is accepted; any other state is logged and rejected before the base check
        // runs.
        if (clientState != SftpState.Ready)
        {
            Logger?.LogWarning("Invalid SFTP client state \"{state}\"." , clientState);
            throw new System.InvalidOperationException($"Invalid SFTP client state: \"{clientState}\".");
        }

        base.CheckConnectionState(client);
    }

    protected override async Task<Sftp> DoConnectAsync(System.Threading.CancellationToken cancellationToken)
    {
        Sftp client = new();

        // Proxy settings are applied before ConnectAsync so that the connection is made through
        // the proxy.
        if (((SftpSettings)_storageSettings).ProxySettings is { } proxySettings)
        {
            client.Proxy.ProxyType = ToRebexFtpProxyType(proxySettings.ProxyType);
            client.Proxy.Host = proxySettings.Host;
            client.Proxy.Port = proxySettings.Port;
            client.Proxy.Credentials = new System.Net.NetworkCredential(proxySettings.UserName, proxySettings.Password);
            client.Proxy.AuthenticationMethod = ToRebexFtpProxyAuthentication(proxySettings.AuthenticationMethod);
        }

        if (Logger is not null)
        {
            // Debug logging of every state transition is attached only when a logger exists.
            client.StateChanged += (sender, eventArgs) => Logger.LogDebug("SFTP client state changed: {prevState} --> {newState}.", eventArgs.OldState, eventArgs.NewState);
        }

        SftpSettings sourceSettings = (SftpSettings)_storageSettings;

        await client.ConnectAsync(sourceSettings.ServerName, sourceSettings.ServerPort).ConfigureAwait(continueOnCapturedContext: false);

        // The server key's MD5 fingerprint is computed once and used both for the check and, as
        // hex, for logging.
        byte[] serverFingerprint = client.Fingerprint.ToArray(SignatureHashAlgorithm.MD5);

        // The check is skipped when no fingerprint is configured; on a mismatch the client is
        // closed and disposed before the throw, so the caller gets no connection.
        if (((SftpSettings)_storageSettings).ServerFingerprintMD5 is { } serverFingerprintMD5 && !System.Linq.Enumerable.SequenceEqual(serverFingerprintMD5, serverFingerprint))
        {
            client.Close();
            client.Dispose();

            Logger?.LogWarning("Invalid SFTP server fingerprint \"{serverFingerprint}\"." , System.Convert.ToHexString(serverFingerprint));
            throw new System.InvalidOperationException(FtpStrings.ERROR_InvalidSftpServerFingerprint);
        }

        Logger?.LogTrace("SFTP server fingerprint is \"{serverFingerprint}\".", System.Convert.ToHexString(serverFingerprint));

        // None and Password both log in with user name and password, and PublicKey uses the local
        // helper. Any other value throws while this switch is evaluated, before the try below.
        Task loginTask = _storageSettings.AuthenticationMethod switch
        {
            SftpAuthenticationMethodEnum.None => client.LoginAsync(sourceSettings.UserName, sourceSettings.Password),
            SftpAuthenticationMethodEnum.Password => client.LoginAsync(sourceSettings.UserName, sourceSettings.Password),
            SftpAuthenticationMethodEnum.PublicKey => InitializeKeyAuthenticationAsync(client, sourceSettings.UserName, sourceSettings.SshPrivateKeyData, sourceSettings.SshPrivateKeyPassword),
            _ => throw new System.InvalidOperationException(string.Format(FtpStrings.ERROR_UnsupportedSftpAuthenticationMethod1, _storageSettings.AuthenticationMethod)),
        };

        try
        {
            // Awaiting here surfaces login errors, including those thrown inside
            // InitializeKeyAuthenticationAsync.
            await loginTask.ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (System.Exception caughtException)
        {
            Logger?.LogError(caughtException, "SFTP login to \"{serverName}\" failed.", sourceSettings.ServerName);

            // The half-open client is closed and disposed, then the original exception is rethrown
            // unchanged.
            client.Close();
            client.Dispose();

            throw;
        }

        if (Logger?.IsEnabled(LogLevel.Information) == true)
        {
            Logger.LogInformation("SFTP connection to \"{serverName}\" successful.", sourceSettings.ServerName);
        }

        // Subscribed only after login succeeds, so the keep-alive timer starts only for
        // authenticated sessions.
        client.StateChanged += OnSftpStateChanged;

        try
        {
            // Queries the working directory as a final step; a failure is only logged, unless
            // cancellation was requested, in which case the exception propagates.
            await client.GetCurrentDirectoryAsync().ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (System.Exception exception) when (!cancellationToken.IsCancellationRequested)
        {
            Logger?.LogError(exception, "SFTP retrieve initial working directory failed.");
        }

        return client;

        static async Task InitializeKeyAuthenticationAsync(Sftp client, string userName, byte[] privateKey, string? privateKeyPassphrase)
        {
            // An empty key array is rejected before any parsing.
            if (privateKey.Length < 1)
            {
                throw new System.InvalidOperationException(FtpStrings.ERROR_NoPrivateKey);
            }

            using System.IO.MemoryStream privateKeyStream = new(privateKey);

            using SshPrivateKey sshPrivateKey = new(privateKeyStream, privateKeyPassphrase);

            // The key stream and the parsed key are disposed when this method returns, after the
            // login has finished.
            await client.LoginAsync(userName, sshPrivateKey).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// Adapts ISftpProxySettings for this handler; its behaviour comes entirely from the
    /// RebexProxySettings base.
    /// </summary>
    private class SftpProxySettings : RebexProxySettings<SftpProxyTypeEnum, SftpProxyAuthenticationMethodEnum>, ISftpProxySettings
    {
        public SftpProxySettings(ISftpProxySettings proxySettings)
            : base(proxySettings)
        {
        }
    }

    /// <summary>
    /// Copies the SFTP-specific values from the source settings at construction.
    /// </summary>
    private class SftpSettings : FtpSettingsBase<ISftpProxySettings>, IStorageSettings
    {
        public SftpSettings(IStorageSettings storageSettings)
            : base(storageSettings, '/')
        {
            AuthenticationMethod = storageSettings.AuthenticationMethod;
            SshPrivateKeyData = storageSettings.SshPrivateKeyData;
            SshPrivateKeyPassword = storageSettings.SshPrivateKeyPassword;

            ServerFingerprintMD5 = storageSettings.ServerFingerprintMD5;

            // Proxy settings are wrapped only when the source has them; otherwise they are not
            // assigned here, and DoConnectAsync skips proxy setup when they are null.
            if (storageSettings.ProxySettings is not null)
            {
                ProxySettings = new SftpProxySettings(storageSettings.ProxySettings);
            }
        }

        public SftpAuthenticationMethodEnum AuthenticationMethod { get; }

        public byte[] SshPrivateKeyData { get; }

        public string? SshPrivateKeyPassword { get; }

        /// <summary>
        /// Expected MD5 bytes of the server's host key, compared byte by byte in DoConnectAsync
        /// when set.
        /// </summary>
        public byte[] ServerFingerprintMD5 { get; }
    }

    /// <summary>
    /// The settings contract a caller supplies: the common FTP settings plus the SFTP login method,
    /// private key data and passphrase, and the expected server fingerprint.
    /// </summary>
    public interface IStorageSettings : IFtpSettingsBase<ISftpProxySettings>
    {
        SftpAuthenticationMethodEnum AuthenticationMethod { get; }

        byte[] SshPrivateKeyData { get; }

        string? SshPrivateKeyPassword { get; }

        byte[] ServerFingerprintMD5 { get; }
    }
}
