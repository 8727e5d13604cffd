namespace Tortevik.Ssh.Common;

public interface ISshTunnelManager
{
	/// <summary>
	/// Opens a tunnel from the local port, through the SSH server, to the remote host and port; disposing it closes the tunnel.
	/// </summary>
	Task<IDisposable> CreateOutgoingTunnelAsync(SshTunnelSettings settings, CancellationToken cancellationToken = default);
}
