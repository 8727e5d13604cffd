using Microsoft.Extensions.Logging;
using Renci.SshNet;

namespace Tortevik.Ssh.Common;

/// <summary>
/// SSH tunnels through SSH.NET: a local port forwarded to the remote host and port.
/// </summary>
public class SshTunnelManager(ILogger<SshTunnelManager>? logger = null) : ISshTunnelManager
{
	public async Task<IDisposable> CreateOutgoingTunnelAsync(SshTunnelSettings settings, CancellationToken cancellationToken = default)
	{
		AuthenticationMethod authenticationMethod = settings.SshServerAuthenticationMethod == SshServerAuthenticationMethodEnum.PublicKey
			? new PrivateKeyAuthenticationMethod(settings.SshServerUserName,
				new PrivateKeyFile(new MemoryStream(settings.SshServerUserPrivateKeyData ?? []), settings.SshServerUserPrivateKeyPassword))
			: new PasswordAuthenticationMethod(settings.SshServerUserName, settings.SshServerUserPassword ?? string.Empty);
		var client = new SshClient(new ConnectionInfo(settings.SshServerHostName, settings.SshServerPort > 0 ? settings.SshServerPort : 22,
			settings.SshServerUserName, authenticationMethod));
		try
		{
			client.HostKeyReceived += (_, e) => e.CanTrust = string.IsNullOrEmpty(settings.SshServerFingerprint)
				|| string.Equals(settings.SshServerFingerprint.Replace(":", string.Empty), Convert.ToHexString(e.FingerPrint), StringComparison.OrdinalIgnoreCase)
				|| settings.SshServerFingerprint.EndsWith(e.FingerPrintSHA256, StringComparison.Ordinal);
			await client.ConnectAsync(cancellationToken).ConfigureAwait(false);
			var port = new ForwardedPortLocal("127.0.0.1", (uint)settings.TunnelLocalPort, settings.TunnelRemoteHostName, (uint)settings.TunnelRemotePort);
			client.AddForwardedPort(port);
			port.Start();
			logger?.LogDebug("SSH tunnel 127.0.0.1:{localPort} -> {remoteHost}:{remotePort} through {server} opened.",
				port.BoundPort, settings.TunnelRemoteHostName, settings.TunnelRemotePort, settings.SshServerHostName);
			return client;
		}
		catch
		{
			client.Dispose();
			throw;
		}
	}
}
