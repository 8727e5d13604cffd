namespace Tortevik.Ssh.Common;

/// <summary>
/// Keep the returned Tunnel undisposed for as long as anything connects through LocalPort.
/// </summary>
public interface ISshTunnelManager
{
	/// <summary>
	/// Opens a tunnel from the local port (a free one for 0), through the SSH server, to the remote host and port; disposing it
	/// closes the tunnel. LocalPort is the port the tunnel's local end listens on at 127.0.0.1.
	/// </summary>
	Task<(IDisposable Tunnel, int LocalPort)> CreateOutgoingTunnelAsync(SshTunnelSettings settings, CancellationToken cancellationToken = default);
}
