// Stand-in for the Rebex SFTP client (paid, not served here): only the members the program calls, handing the work on
// to SSH.NET's SftpClient, through a proxy when one is set.
using System.Net;
using System.Net.Sockets;
using Rebex.IO;
using Rebex.Security.Cryptography;
using Renci.SshNet;
using Renci.SshNet.Common;
using SshNetSftpException = Renci.SshNet.Common.SftpException;

namespace Rebex.Net;

public enum SftpState
{
	Disconnected,
	Ready,
	Working,
	Closed,
}

public class SftpStateChangedEventArgs(SftpState oldState, SftpState newState) : EventArgs
{
	public SftpState OldState => oldState;

	public SftpState NewState => newState;
}

public enum ProxyType
{
	None,
	Socks4,
	/// <summary>
	/// CreateConnectionInfo throws NotSupportedException for this value, whereas Rebex connects
	/// through SOCKS4a proxies.
	/// </summary>
	Socks4a,
	Socks5,
	HttpConnect,
}

public enum ProxyAuthentication
{
	Basic,
	NtlmSspi,
	Digest,
}

public class Proxy
{
	public ProxyType ProxyType { get; set; }

	public string Host { get; set; }

	public int Port { get; set; }

	public NetworkCredential Credentials { get; set; }

	/// <summary>
	/// This stub ignores the value and passes only the user name and password on to SSH.NET. Rebex
	/// chooses the proxy login scheme from it.
	/// </summary>
	public ProxyAuthentication AuthenticationMethod { get; set; }
}

/// <summary>The server's host key fingerprint; SSH.NET gives it as MD5.</summary>
public class SshFingerprint(byte[] md5)
{
	/// <summary>
	/// The algorithm argument is ignored and the MD5 bytes are always returned, unlike Rebex, which
	/// gives the hash for the algorithm asked for.
	/// </summary>
	public byte[] ToArray(SignatureHashAlgorithm algorithm) => md5;
}

public sealed class SshPrivateKey(Stream stream, string password) : IDisposable
{
	internal PrivateKeyFile KeyFile { get; } = new(stream, password);

	public void Dispose() => KeyFile.Dispose();
}

public sealed class Sftp : TransferClient
{
	private SftpClient _client;

	private string _serverName;

	private int _serverPort;

	private SftpState _state = SftpState.Disconnected;

	public event EventHandler<SftpStateChangedEventArgs> StateChanged;

	public Proxy Proxy { get; } = new();

	/// <summary>The host key the server showed in <see cref="ConnectAsync"/>; the login accepts only this key.</summary>
	public SshFingerprint Fingerprint { get; private set; }

	public SftpState State => _state is SftpState.Ready or SftpState.Working && _client?.IsConnected != true ? SftpState.Disconnected : _state;

	/// <summary>
	/// Fetches the server's host key, which the caller checks before it logs in: SSH.NET logs in while it connects, so this
	/// first connection refuses the key once it has it.
	/// </summary>
	public Task ConnectAsync(string serverName, int serverPort) => Run(async token =>
	{
		_serverName = serverName;
		_serverPort = serverPort;
		Fingerprint = null;
		using var probe = new SshClient(CreateConnectionInfo("probe", new NoneAuthenticationMethod("probe")));
		probe.HostKeyReceived += (sender, eventArgs) =>
		{
			Fingerprint = new SshFingerprint(eventArgs.FingerPrint);
			eventArgs.CanTrust = false;
		};
		try
		{
			await probe.ConnectAsync(token);
		}
		catch (SshConnectionException) when (Fingerprint != null)
		{
		}

		return serverName;
	});

	public Task LoginAsync(string userName, string password) => LoginAsync(new PasswordAuthenticationMethod(userName, password));

	public Task LoginAsync(string userName, SshPrivateKey privateKey) => LoginAsync(new PrivateKeyAuthenticationMethod(userName, privateKey.KeyFile));

	public Task KeepAliveAsync()
	{
#pragma warning disable CS0618 // one keep-alive now, as Rebex sends it
		_client.SendKeepAlive();
#pragma warning restore CS0618
		return Task.CompletedTask;
	}

	/// <summary>SFTP servers such as OpenSSH have no checksum command.</summary>
	public Task<Checksum> GetChecksumAsync(string remotePath, ChecksumAlgorithm algorithm)
		=> Task.FromException<Checksum>(new SftpException($"The server has no {algorithm} checksum command.", SftpExceptionStatus.ProtocolError, "8"));

	public void Close()
	{
		_client?.Disconnect();
		SetState(SftpState.Closed);
	}

	public override void CheckConnectionState()
	{
		if (_client?.IsConnected != true)
		{
			throw new SftpException("The connection is closed.", SftpExceptionStatus.ConnectionClosed);
		}
	}

	public override void Dispose()
	{
		_client?.Dispose();
		SetState(SftpState.Closed);
	}

	protected override Exception Translate(Exception exception)
	{
		for (var inner = exception; inner != null; inner = inner.InnerException)
		{
			switch (inner)
			{
				case SftpException:
					return inner;
				case SshNetSftpException sftp:
					return new SftpException(sftp.Message, SftpExceptionStatus.ProtocolError, ((int)sftp.StatusCode).ToString(), exception);
				case SshOperationTimeoutException or TimeoutException:
					return new SftpException(inner.Message, SftpExceptionStatus.Timeout, null, exception);
				case SshConnectionException or SocketException:
					return new SftpException(inner.Message, SftpExceptionStatus.ConnectFailure, null, exception);
				case IOException or ObjectDisposedException:
					return new SftpException(inner.Message, SftpExceptionStatus.ConnectionClosed, null, exception);
			}
		}

		return new SftpException(exception.Message, SftpExceptionStatus.UnclassifiableError, null, exception);
	}

	protected override Task<string> DoGetCurrentDirectoryAsync(CancellationToken token) => Task.FromResult(_client.WorkingDirectory);

	protected override Task DoChangeDirectoryAsync(string path, CancellationToken token) => _client.ChangeDirectoryAsync(Resolve(path), token);

	protected override Task DoCreateDirectoryAsync(string path, CancellationToken token) => _client.CreateDirectoryAsync(Resolve(path), token);

	protected override Task DoDeleteFileAsync(string path, CancellationToken token) => _client.DeleteFileAsync(Resolve(path), token);

	protected override async Task<IEnumerable<FileSystemItem>> ListAsync(string path, CancellationToken token)
	{
		var directory = Resolve(path);
		var items = new List<FileSystemItem>();
		await foreach (var file in _client.ListDirectoryAsync(directory, token))
		{
			items.Add(new FileSystemItem(file.Name, Combine(directory, file.Name), file.Length, file.IsDirectory, file.IsRegularFile));
		}

		return items;
	}

	protected override Task DoGetFileAsync(string remotePath, Stream outputStream, long remoteOffset, CancellationToken token)
		=> TransferAsync(remotePath, FileMode.Open, FileAccess.Read, remoteOffset, remote => remote.CopyToAsync(outputStream, token), token);

	protected override Task DoPutFileAsync(Stream sourceStream, string remotePath, long remoteOffset, CancellationToken token)
		=> TransferAsync(remotePath, remoteOffset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write, remoteOffset, remote => sourceStream.CopyToAsync(remote, token), token);

	private async Task TransferAsync(string remotePath, FileMode mode, FileAccess access, long remoteOffset, Func<Stream, Task> copy, CancellationToken token)
	{
		SetState(SftpState.Working);
		try
		{
			await using var remote = await _client.OpenAsync(Resolve(remotePath), mode, access, token);
			remote.Seek(remoteOffset, SeekOrigin.Begin);
			await copy(remote);
		}
		finally
		{
			SetState(SftpState.Ready);
		}
	}

	private Task LoginAsync(AuthenticationMethod authenticationMethod) => Run(async token =>
	{
		if (Fingerprint == null)
		{
			throw new InvalidOperationException("Connect first.");
		}

		_client?.Dispose();
		_client = new SftpClient(CreateConnectionInfo(authenticationMethod.Username, authenticationMethod));
		_client.HostKeyReceived += (sender, eventArgs) => eventArgs.CanTrust = eventArgs.FingerPrint.AsSpan().SequenceEqual(Fingerprint.ToArray(SignatureHashAlgorithm.MD5));
		await _client.ConnectAsync(token);
		SetState(SftpState.Ready);
		return authenticationMethod.Username;
	});

	/// <summary>SSH.NET opens files and folders from the folder the session started in: relative paths are made absolute here.</summary>
	private string Resolve(string path) => path.StartsWith('/') ? path : path.Length > 0 ? Combine(_client.WorkingDirectory, path) : _client.WorkingDirectory;

	/// <summary>SSH.NET connects through SOCKS4, SOCKS5 and HTTP CONNECT proxies.</summary>
	private ConnectionInfo CreateConnectionInfo(string userName, AuthenticationMethod authenticationMethod) => new(_serverName, _serverPort, userName,
		Proxy.ProxyType switch
		{
			ProxyType.None => ProxyTypes.None,
			ProxyType.Socks4 => ProxyTypes.Socks4,
			ProxyType.Socks5 => ProxyTypes.Socks5,
			ProxyType.HttpConnect => ProxyTypes.Http,
			_ => throw new NotSupportedException($"The stand-in has no {Proxy.ProxyType} proxy."),
		},
		Proxy.Host, Proxy.Port, Proxy.Credentials?.UserName, Proxy.Credentials?.Password, authenticationMethod);

	private void SetState(SftpState state)
	{
		var oldState = _state;
		_state = state;
		if (oldState != state)
		{
			StateChanged?.Invoke(this, new SftpStateChangedEventArgs(oldState, state));
		}
	}
}
