// Stand-in for the Rebex FTP client (paid, not served here): only the members the program calls, handing the work on
// to FluentFTP's AsyncFtpClient, or to its client for the proxy.
using System.Net;
using System.Net.Sockets;
using FluentFTP;
using FluentFTP.Exceptions;
using FluentFTP.Proxy.AsyncProxy;
using Rebex.IO;
using Rebex.Security.Certificates;

namespace Rebex.Net;

public enum SslMode
{
	None,
	Implicit,
	Explicit,
}

public enum FtpState
{
	Disconnected,
	Ready,
}

public enum FtpProxyType
{
	None,
	Socks4,
	Socks4a,
	Socks5,
	HttpConnect,
	FtpSite,
	FtpUser,
	FtpOpen,
	FtpDoubleLogin,
}

public enum FtpProxyAuthentication
{
	Basic,
	NtlmOrNegotiate,
	Digest,
}

public class FtpProxy
{
	public FtpProxyType ProxyType { get; set; }

	public string Host { get; set; }

	public int Port { get; set; }

	public string UserName { get; set; }

	public string Password { get; set; }

	public FtpProxyAuthentication AuthenticationMethod { get; set; }
}

/// <summary>Kept for the program; FluentFTP has none of these, and keeps its own behaviour.</summary>
public class FtpSettings
{
	public bool ConnectPassiveLater { get; set; }

	public bool DisableInvalidPassiveModeAddressWorkaround { get; set; }

	public bool EnableControlConnectionFlushing { get; set; }

	public bool PauseBeforeUploadClose { get; set; }
}

[Flags]
public enum FtpExtensions
{
	None = 0,
	MachineProcessingList = 1,
}

public enum TlsCertificateAcceptance
{
	Bad,
}

/// <summary>A server certificate to accept or reject; one that is neither accepted nor rejected is rejected.</summary>
public class SslCertificateValidationEventArgs(FtpSslValidationEventArgs eventArgs, string serverName) : EventArgs
{
	public CertificateChain CertificateChain { get; } = new(eventArgs.Certificate, eventArgs.Chain, eventArgs.PolicyErrors);

	public string ServerName => serverName;

	public void Accept() => eventArgs.Accept = true;

	public void Reject(ValidationStatus status) => eventArgs.Accept = false;

	public void Reject(TlsCertificateAcceptance acceptance) => eventArgs.Accept = false;
}

public sealed class Ftp : TransferClient
{
	private AsyncFtpClient _client;

	private SslMode _sslMode;

	public Ftp() => _client = Wire(new AsyncFtpClient());

	public event EventHandler<SslCertificateValidationEventArgs> ValidatingCertificate;

	public LogWriterBase LogWriter { get; set; }

	/// <summary>Milliseconds; 0 or less keeps FluentFTP's defaults.</summary>
	public int Timeout { get; set; }

	public bool Passive { get; set; } = true;

	public FtpProxy Proxy { get; } = new();

	public FtpSettings Settings { get; } = new();

	/// <summary>Without <see cref="FtpExtensions.MachineProcessingList"/> listings use LIST, not MLSD.</summary>
	public FtpExtensions EnabledExtensions { get; set; } = FtpExtensions.MachineProcessingList;

	public FtpState State => _client.IsConnected && _client.IsAuthenticated ? FtpState.Ready : FtpState.Disconnected;

	/// <summary>Keeps the server and the security: FluentFTP connects and logs in in one step, in <see cref="LoginAsync"/>.</summary>
	public Task ConnectAsync(string serverName, int serverPort, SslMode security)
	{
		_client.Host = serverName;
		_client.Port = serverPort;
		_sslMode = security;
		return Task.CompletedTask;
	}

	public Task LoginAsync(string userName, string password) => Run(async token =>
	{
		if (Proxy.ProxyType != FtpProxyType.None)
		{
			var profile = new FtpProxyProfile
			{
				ProxyHost = Proxy.Host, ProxyPort = Proxy.Port, FtpHost = _client.Host, FtpPort = _client.Port,
				ProxyCredentials = string.IsNullOrEmpty(Proxy.UserName) ? null : new NetworkCredential(Proxy.UserName, Proxy.Password),
			};
			// Only these five proxy types are handled here, and AuthenticationMethod is never
			// read. Rebex also connects through FtpSite, FtpOpen and FtpDoubleLogin proxies and
			// authenticates to HTTP proxies with the chosen method.
			AsyncFtpClient client = Proxy.ProxyType switch
			{
				FtpProxyType.Socks4 => new AsyncFtpClientSocks4Proxy(profile),
				FtpProxyType.Socks4a => new AsyncFtpClientSocks4aProxy(profile),
				FtpProxyType.Socks5 => new AsyncFtpClientSocks5Proxy(profile),
				FtpProxyType.HttpConnect => new AsyncFtpClientHttp11Proxy(profile),
				FtpProxyType.FtpUser => new AsyncFtpClientUserAtHostProxy(profile),
				_ => throw new NotSupportedException($"The stand-in has no {Proxy.ProxyType} proxy."),
			};
			await _client.DisposeAsync();
			_client = Wire(client);
		}

		_client.Credentials = new NetworkCredential(userName, password);
		_client.Config.EncryptionMode = _sslMode switch { SslMode.Implicit => FtpEncryptionMode.Implicit, SslMode.Explicit => FtpEncryptionMode.Explicit, _ => FtpEncryptionMode.None };
		_client.Config.DataConnectionType = Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
		if (Timeout > 0)
		{
			_client.Config.ConnectTimeout = _client.Config.ReadTimeout = Timeout;
			_client.Config.DataConnectionConnectTimeout = _client.Config.DataConnectionReadTimeout = Timeout;
		}

		await _client.Connect(token);
		return userName;
	});

	public Task<Checksum> GetChecksumAsync(string remotePath, ChecksumAlgorithm algorithm) => Run(async token =>
	{
		var hashAlgorithm = algorithm switch { ChecksumAlgorithm.Crc32 => FtpHashAlgorithm.CRC, ChecksumAlgorithm.Md5 => FtpHashAlgorithm.MD5, _ => FtpHashAlgorithm.SHA1 };
		var hash = await _client.GetChecksum(remotePath, hashAlgorithm, token);
		return hash.IsValid && hash.Algorithm == hashAlgorithm
			? new Checksum(algorithm, hash.Value)
			: throw new FtpException($"The server has no {algorithm} checksum command.", FtpExceptionStatus.UnsupportedFeature);
	});

	public override void CheckConnectionState()
	{
		if (!_client.IsConnected)
		{
			throw new FtpException("The connection is closed.", FtpExceptionStatus.ConnectionClosed);
		}
	}

	public override void Dispose() => _client.DisposeAsync().AsTask().GetAwaiter().GetResult();

	/// <summary>Connects the FluentFTP client (a plain one, or one of its proxy clients) to this client's events and log.</summary>
	private AsyncFtpClient Wire(AsyncFtpClient client)
	{
		client.Config.SanitizeTraversal = false; // the program walks up with ".."
		client.ValidateCertificate += (sender, eventArgs) => ValidatingCertificate?.Invoke(this, new SslCertificateValidationEventArgs(eventArgs, client.Host));
		client.LegacyLogger = (level, message) => LogWriter?.Write(
			level switch { FtpTraceLevel.Error => LogLevel.Error, FtpTraceLevel.Verbose => LogLevel.Verbose, _ => LogLevel.Info },
			typeof(Ftp), GetHashCode(), "FTP", message);
		return client;
	}

	protected override Exception Translate(Exception exception)
	{
		for (var inner = exception; inner != null; inner = inner.InnerException)
		{
			switch (inner)
			{
				case FtpException:
					return inner;
				case FtpHashUnsupportedException:
					return new FtpException(inner.Message, FtpExceptionStatus.UnsupportedFeature, null, exception);
				case FtpCommandException command:
					return new FtpException(command.Message, FtpExceptionStatus.ProtocolError, command.CompletionCode, exception);
				case TimeoutException:
					return new FtpException(inner.Message, FtpExceptionStatus.Timeout, null, exception);
				case SocketException:
					return new FtpException(inner.Message, FtpExceptionStatus.ConnectFailure, null, exception);
				case IOException:
					return new FtpException(inner.Message, FtpExceptionStatus.ConnectionClosed, null, exception);
			}
		}

		return new FtpException(exception.Message, FtpExceptionStatus.UnclassifiableError, null, exception);
	}

	protected override Task<string> DoGetCurrentDirectoryAsync(CancellationToken token) => _client.GetWorkingDirectory(token);

	protected override Task DoChangeDirectoryAsync(string path, CancellationToken token) => _client.SetWorkingDirectory(path, token);

	protected override Task DoCreateDirectoryAsync(string path, CancellationToken token) => _client.CreateDirectory(path, false, token);

	protected override Task DoDeleteFileAsync(string path, CancellationToken token) => _client.DeleteFile(path, token);

	protected override async Task<IEnumerable<FileSystemItem>> ListAsync(string path, CancellationToken token)
	{
		var directory = path.Length > 0 ? path : await _client.GetWorkingDirectory(token);
		return (await _client.GetListing(directory, EnabledExtensions.HasFlag(FtpExtensions.MachineProcessingList) ? FtpListOption.Auto : FtpListOption.ForceList, token)).Select(item => new FileSystemItem(item.Name, Combine(directory, item.Name),
			item.Size < 0 ? -1 : item.Size, item.Type == FtpObjectType.Directory, item.Type == FtpObjectType.File));
	}

	protected override async Task DoGetFileAsync(string remotePath, Stream outputStream, long remoteOffset, CancellationToken token)
	{
		if (!await _client.DownloadStream(outputStream, remotePath, remoteOffset, null, token))
		{
			throw new FtpException($"Failed to download \"{remotePath}\".", FtpExceptionStatus.UnclassifiableError);
		}
	}

	/// <summary>From offset 0 the remote file is replaced; otherwise FluentFTP resumes it from its remote size.</summary>
	protected override async Task DoPutFileAsync(Stream sourceStream, string remotePath, long remoteOffset, CancellationToken token)
	{
		if (await _client.UploadStream(sourceStream, remotePath, remoteOffset == 0 ? FtpRemoteExists.Overwrite : FtpRemoteExists.Resume, false, null, token) == FtpStatus.Failed)
		{
			throw new FtpException($"Failed to upload \"{remotePath}\".", FtpExceptionStatus.UnclassifiableError);
		}
	}
}
