/*
 * Opens SSH tunnels with SSH.NET that forward a loopback port through an SSH server to a remote
 * host and port, and lets callers share an open tunnel. CreateOutgoingTunnelAsync looks the
 * settings up in a dictionary, opens a tunnel only when there is none, raises its use count and
 * returns a handle. Disposing that handle lowers the count, and at zero the tunnel is removed and
 * its client disposed. One semaphore guards the dictionary and every count on both paths. The
 * dictionary compares SshTunnelSettings, a class without an Equals override, by reference, so only
 * calls passing the same settings object share a tunnel.
 */
using Microsoft.Extensions.Logging;
using Renci.SshNet;

namespace Tortevik.Ssh.Common;

/// <summary>
/// SSH tunnels through SSH.NET: a local port forwarded to the remote host and port. Connections opened with the same
/// tunnel settings while their tunnel is open share it; the tunnel closes when the last of them is disposed.
/// </summary>
public class SshTunnelManager(ILogger<SshTunnelManager>? logger = null) : ISshTunnelManager
{
	private sealed class Tunnel(SshClient client, int localPort)
	{
		public SshClient Client { get; } = client;
		public int LocalPort { get; } = localPort;
		public int UseCount { get; set; }
	}

	private readonly SemaphoreSlim _syncRoot = new(1, 1);
	private readonly Dictionary<SshTunnelSettings, Tunnel> _tunnels = [];

	public async Task<(IDisposable Tunnel, int LocalPort)> CreateOutgoingTunnelAsync(SshTunnelSettings settings, CancellationToken cancellationToken = default)
	{
		// The wait comes before the try, so a cancelled wait throws without holding the semaphore
		// and never reaches the Release in finally.
		await _syncRoot.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			if (!_tunnels.TryGetValue(settings, out var tunnel))
			{
				// The tunnel is opened while the lock is held, so a second caller with the same
				// settings waits and then reuses it. If opening throws, nothing is added and no
				// count changes.
				tunnel = await OpenAsync(settings, cancellationToken).ConfigureAwait(false);
				_tunnels.Add(settings, tunnel);
			}
			tunnel.UseCount++;
			// The returned port is the port actually bound, which the system picks when
			// TunnelLocalPort is 0.
			return (new Handle(() => Release(settings, tunnel)), tunnel.LocalPort);
		}
		finally
		{
			_syncRoot.Release();
		}
	}

	private void Release(SshTunnelSettings settings, Tunnel tunnel)
	{
		// Release runs from a synchronous Dispose, so it uses the blocking Wait.
		_syncRoot.Wait();
		try
		{
			// With two handles the count is 2: the first Dispose leaves 1, and the second reaches
			// 0, removes the entry and disconnects the tunnel.
			if (--tunnel.UseCount == 0)
			{
				_tunnels.Remove(settings);
				tunnel.Client.Dispose();
				logger?.LogDebug("SSH tunnel from 127.0.0.1:{localPort} closed.", tunnel.LocalPort);
			}
		}
		finally
		{
			_syncRoot.Release();
		}
	}

	private async Task<Tunnel> OpenAsync(SshTunnelSettings settings, CancellationToken cancellationToken)
	{
		// Any method other than PublicKey logs in by password. A missing key gives an empty key
		// stream, and a missing password gives an empty string.
		AuthenticationMethod authenticationMethod = settings.SshServerAuthenticationMethod == SshServerAuthenticationMethodEnum.PublicKey
			? new PrivateKeyAuthenticationMethod(settings.SshServerUserName,
				new PrivateKeyFile(new MemoryStream(settings.SshServerUserPrivateKeyData ?? []), settings.SshServerUserPrivateKeyPassword))
			: new PasswordAuthenticationMethod(settings.SshServerUserName, settings.SshServerUserPassword ?? string.Empty);
		// A port of 0 or less falls back to the standard SSH port 22.
		var client = new SshClient(new ConnectionInfo(settings.SshServerHostName, settings.SshServerPort > 0 ? settings.SshServerPort : 22,
			settings.SshServerUserName, authenticationMethod));
		try
		{
			// An empty fingerprint trusts any host key. Otherwise the key must match either the
			// MD5 hex, with colons dropped and case ignored, or end in SSH.NET's SHA-256 text, so
			// both "aa:bb:…" and "SHA256:…" forms are accepted.
			client.HostKeyReceived += (_, e) => e.CanTrust = string.IsNullOrEmpty(settings.SshServerFingerprint)
				|| string.Equals(settings.SshServerFingerprint.Replace(":", string.Empty), Convert.ToHexString(e.FingerPrint), StringComparison.OrdinalIgnoreCase)
				|| settings.SshServerFingerprint.EndsWith(e.FingerPrintSHA256, StringComparison.Ordinal);
			await client.ConnectAsync(cancellationToken).ConfigureAwait(false);
			// The forward listens on loopback only, so the tunnel cannot be reached from other
			// machines.
			var port = new ForwardedPortLocal("127.0.0.1", (uint)settings.TunnelLocalPort, settings.TunnelRemoteHostName, (uint)settings.TunnelRemotePort);
			client.AddForwardedPort(port);
			port.Start();
			logger?.LogDebug("SSH tunnel 127.0.0.1:{localPort} -> {remoteHost}:{remotePort} through {server} opened.",
				port.BoundPort, settings.TunnelRemoteHostName, settings.TunnelRemotePort, settings.SshServerHostName);
			return new Tunnel(client, (int)port.BoundPort);
		}
		catch
		{
			// Any failure after the client is created disposes it, so no half-open connection is
			// kept.
			client.Dispose();
			throw;
		}
	}

	private sealed class Handle(Action release) : IDisposable
	{
		private Action? _release = release;

		/// <summary>
		/// The exchange lets the release run at most once, even if Dispose is called twice or from
		/// two threads, so the use count cannot drop too far.
		/// </summary>
		public void Dispose() => Interlocked.Exchange(ref _release, null)?.Invoke();
	}
}
