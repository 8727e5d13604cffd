namespace Tortevik.Ssh.Common;

/// <summary>
/// An SSH tunnel from a local port, through an SSH server, to a remote host and port.
/// </summary>
public class SshTunnelSettings
{
	public required string SshServerHostName { get; init; }
	public int SshServerPort { get; init; }
	public required string SshServerUserName { get; init; }
	public SshServerAuthenticationMethodEnum SshServerAuthenticationMethod { get; init; }
	public string? SshServerUserPassword { get; init; }
	public byte[]? SshServerUserPrivateKeyData { get; init; }
	public string? SshServerUserPrivateKeyPassword { get; init; }
	public string? SshServerFingerprint { get; init; }
	public int TunnelLocalPort { get; init; }
	public required string TunnelRemoteHostName { get; init; }
	public int TunnelRemotePort { get; init; }
}
