/*
 * Adapts a Rebex FTP or SFTP client to the generic storage handler: it keeps one cached
 * connection, maps the handler's normalized relative paths onto absolute server paths under a
 * configured root, and turns server errors into storage exceptions. Most operations run in the
 * same order: ConnectAsync, then GoToDirectoryAsync, then a client call wrapped in RegisterAbort
 * so that cancelling the token aborts the client. ConnectAsync must run before any path conversion
 * when the configured path is relative, because the root is built from the server's initial
 * directory that it records. Downloads, uploads and checksum reads retry with delays and resume
 * from the bytes already moved. Checksums the server reports are kept on the returned file objects
 * and checked later against a hash of the local stream.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;
using StorageObject = Tortevik.SqlBak3.App.Storage.Common.StorageObject;

namespace Tortevik.SqlBak3.App.Storage.FTP;

using Rebex;
using Rebex.IO;
using Rebex.Net;
using Rebex.Security.Cryptography;

/// <summary>
/// Derived classes supply the concrete client through DoConnectAsync and adjust the incoming
/// settings through PrepareSettings; everything else here works through the shared IFtp interface.
/// </summary>
public abstract class
	FtpObjectsHandlerBase<TFtpClient, ISettings> : AbstractStorageObjectsHandler where TFtpClient : class, IFtp where ISettings : IFtpSettingsBase
{
	protected const char DirectorySeparatorChar = '/';

	/// <summary>
	/// Total number of connection attempts, counting the first one, so a connection is retried at
	/// most twice.
	/// </summary>
	protected const int CONNECTION_ATTEMPT_COUNT = 3;
	/// <summary>
	/// Holds the settings after PrepareSettings has run; every path and checksum decision reads
	/// these, not the settings the caller passed in.
	/// </summary>
	protected readonly ISettings _storageSettings;

	protected const string SFTP_ERROR_NO_SUCH_FILE = "2"; // SSH_FX_NO_SUCH_FILE
	protected const string SFTP_ERROR_PERMISSION_DENIED = "3"; // SSH_FX_PERMISSION_DENIED
	protected const string SFTP_ERROR_OP_UNSUPPORTED = "8"; // SSH_FX_OP_UNSUPPORTED
	protected const string FTP_ERROR_NO_SUCH_FILE_OR_ACCESS_DENIED = "550";

	/// <summary>
	/// Server working directory right after login. It is read once per handler and is the base that
	/// GetAbsoluteRootPath uses when the configured path does not start with '/'.
	/// </summary>
	protected string? _initialPath;
	/// <summary>
	/// Checksum algorithms the server has refused. They are remembered for the handler's lifetime
	/// so later checksum requests skip them.
	/// </summary>
	private readonly List<ChecksumAlgorithm> _unsupportderChecksumAlgorithms = new List<ChecksumAlgorithm>();

	/// <summary>
	/// The cached connection shared by all operations. It is only cleared through
	/// Interlocked.Exchange, so a client is handed to DisposeClient once even if disposal and a
	/// failed state check race.
	/// </summary>
	private TFtpClient? _ftpClient;

	protected abstract ISettings PrepareSettings(ISettings storageSettings);

	protected abstract Task<TFtpClient> DoConnectAsync(CancellationToken cancellationToken);

	protected class FtpMetadata : IStorageMetadata
	{
		public FtpMetadata()
		{
			// Int32.MaxValue / 2 is 1073741823, and multiplying by 16384 gives 2^44 - 16384 bytes,
			// just under the 16 TiB in the note.
			MaxFileSize = 16384L * (Int32.MaxValue / 2); // 16 TiB
		}

		public long? TotalSize { get; init; }

		public long? FreeSize { get; init; }

		public long MaxFileSize { get; init; }
	}

	static FtpObjectsHandlerBase()
	{
		// Makes legacy code-page encodings available through Encoding.GetEncoding, which .NET Core
		// does not provide by default; settings may carry such an encoding for file names.
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		// A key that is already set is left alone; the built-in key is applied only when none is
		// present.
		if (string.IsNullOrEmpty(Licensing.Key))
			Licensing.Key = TortevikDefs.RebexLicenseKey;

		// Registers Curve25519 with Rebex so that key exchanges using that curve can be
		// negotiated.
		AsymmetricKeyAlgorithm.Register(Curve25519.Create);
	}


	protected class FtpDirectory : StorageDirectory
	{
		public FtpDirectory(string relativePath) : base(relativePath)
		{
		}
	}

	/// <summary>
	/// PrepareSettings is abstract and runs from this base constructor, before the derived
	/// constructor body, so overrides must not rely on state that the derived constructor sets.
	/// </summary>
	protected FtpObjectsHandlerBase(ISettings storageSettings, ILogger? logger)
		: base(logger)
	{
		_storageSettings = PrepareSettings(storageSettings);
	}

	protected static StorageInvalidPathException CreateInvalidPathException(string absolutePath)
		=> new StorageInvalidPathException(absolutePath, innerException: new Exception(FtpStrings.ERROR_InvalidPath));

	protected static StorageFileNotFoundException CreateFileNotFoundException(string absolutePath, Exception? innerException)
		=> new StorageFileNotFoundException(absolutePath, innerException: innerException);

	protected static StorageDirectoryNotFoundException CreateDirectoryNotFoundException(string absolutePath, Exception? innerException)
		=> new StorageDirectoryNotFoundException(absolutePath, innerException: innerException);

	/// <summary>
	/// Builds an access-denied error for a directory without letting path conversion fail. If the
	/// absolute path cannot be computed, the warning is logged and the raw relative path is used in
	/// the message.
	/// </summary>
	protected StorageSecurityException CreateAccessDeniedException(StorageObjectId directoryId, Exception? innerException)
	{
		string absolutePath;

		try
		{
			absolutePath = ToStorageAbsolutePath(directoryId.RelativePath, true);
		}
		catch (Exception e)
		{
			Logger?.LogWarning(e, "Failed to convert relative path to absolute path. Path: \"{path}\".", directoryId.RelativePath);
			absolutePath = directoryId.RelativePath;
		}

		return CreateAccessDeniedException(absolutePath, innerException);
	}

	protected static StorageSecurityException CreateAccessDeniedException(string absolutePath, Exception? innerException)
		=> StorageSecurityException.PathAccessDenied(absolutePath, innerException);

	/// <summary>
	/// Rejects paths that fail StorageObjectId's validation, then swaps the storage-wide separator
	/// for '/'. An invalid input throws StorageInvalidPathException rather than returning a partial
	/// result.
	/// </summary>
	protected static string NormalizedRelativePathToStorageRelativePath(string normalizedRelativePath)
	{
		if (!StorageObjectId.IsValidNormalizedRelativePath(normalizedRelativePath))
		{
			throw new StorageInvalidPathException(normalizedRelativePath);
		}

		var storageRelativePath = normalizedRelativePath.Replace(StorageObjectId.DirectorySeparatorChar, DirectorySeparatorChar);

		return storageRelativePath;
	}

	/// <summary>
	/// A path is valid when it starts with '/' and every segment after that first character passes
	/// the file-name rules. For example, "/" alone is accepted, and "/backups/db" checks "backups"
	/// and "db" one by one.
	/// </summary>
	protected bool IsPathValid(string path)
		=> path.Length > 0 && path[0] == DirectorySeparatorChar
		                   && (path.Substring(1, path.Length - 1) is var subPath
	                          && (subPath == string.Empty
		                      || subPath.Split(DirectorySeparatorChar).All(p => IsObjectNameValid(p, StorageObjectTypeEnum.File))));

	/// <summary>
	/// Joins the root and the relative path, trims stray '/' from both ends, then prefixes a single
	/// '/'. For example, root "/backups" and relative "db/full" give "/backups/db/full", and root
	/// "/" with an empty relative path gives "/". Storage exceptions always pass through; any other
	/// failure is wrapped only when wrapUnexpectedExceptions is true.
	/// </summary>
	protected string ToStorageAbsolutePath(string normalizedRelativePath, bool wrapUnexpectedExceptions = true)
	{
		string absolutePath;
		try
		{
			var relativePath = NormalizedRelativePathToStorageRelativePath(normalizedRelativePath);
			absolutePath = DirectorySeparatorChar + (GetAbsoluteRootPath() + DirectorySeparatorChar + relativePath).Trim(DirectorySeparatorChar);

			if (!IsPathValid(absolutePath))
			{
				throw CreateInvalidPathException(absolutePath);
			}
		}
		catch (Exception ex)
		{
			if (ex is StorageException)
			{
				throw;
			}

			if (wrapUnexpectedExceptions)
			{
				throw new StorageUnexpectedException(ex);
			}
			throw;
		}

		return absolutePath;
	}

	/// <summary>
	/// Never throws. On any failure it logs the problem and returns false, with the input path
	/// copied to absolutePath so callers still have something to display.
	/// </summary>
	private bool TryToStorageAbsolutePath(string normalizedRelativePath, out string absolutePath)
	{
		bool success;
		try
		{
			absolutePath = ToStorageAbsolutePath(normalizedRelativePath, false);
			success = true;
		}
		catch (Exception ex)
		{
			success = false;
			absolutePath = normalizedRelativePath;
			Logger?.LogWarning(ex, "Failed to convert relative path to absolute path. Path: \"{path}\".", normalizedRelativePath);
		}
		return success;
	}

	/// <summary>
	/// Reverses ToStorageAbsolutePath. With root "/backups", "/backups/db/x.bak" becomes
	/// "db/x.bak", with '/' replaced by the storage separator. A path outside the root is returned
	/// unchanged.
	/// </summary>
	protected string ToStorageNormalizedRelativePath(string absolutePath)
	{
		string normalizedRelativePath;

		string rootPath = GetAbsoluteRootPath();
		if (absolutePath.StartsWith(rootPath))
		{
			var relativePath = absolutePath[rootPath.Length..].TrimStart(DirectorySeparatorChar);
			normalizedRelativePath = relativePath.Replace(DirectorySeparatorChar, StorageObjectId.DirectorySeparatorChar);
		}
		else
		{
			normalizedRelativePath = absolutePath;
		}

		return normalizedRelativePath;
	}

	/// <summary>
	/// When directoryId is given, the path is built from that directory plus the item's name;
	/// otherwise it is derived from the item's own absolute path. The same rule applies in the two
	/// methods below.
	/// </summary>
	protected FtpFile ToStorageFile(FileSystemItem fileInfo, StorageObjectId? directoryId)
	{
		var normalizedRelativePath = !directoryId.HasValue
			? ToStorageNormalizedRelativePath(fileInfo.Path)
			: StorageObjectId.BuildNormalizedRelativePath(directoryId.Value.RelativePath, fileInfo.Name);
		var file = new FtpFile(normalizedRelativePath, fileInfo.Length);

		return file;
	}

	protected FtpFileWithChecksum ToStorageFile(FileSystemItem fileInfo, StorageObjectId? directoryId, FtpFileChecksum? checksum)
	{
		var normalizedRelativePath = !directoryId.HasValue
			? ToStorageNormalizedRelativePath(fileInfo.Path)
			: StorageObjectId.BuildNormalizedRelativePath(directoryId.Value.RelativePath, fileInfo.Name);
		var file = new FtpFileWithChecksum(normalizedRelativePath, fileInfo.Length) { Checksum = checksum };

		return file;
	}

	protected FtpDirectory ToStorageDirectory(FileSystemItem directoryInfo, StorageObjectId? directoryId)
	{
		var relativePath = !directoryId.HasValue
			? ToStorageNormalizedRelativePath(directoryInfo.Path)
			: StorageObjectId.BuildNormalizedRelativePath(directoryId.Value.RelativePath, directoryInfo.Name);
		var directory = new FtpDirectory(relativePath);

		return directory;
	}

	/// <summary>
	/// Returns null for a null item and for an item that is neither a directory nor a file, so
	/// callers filter such entries out instead of failing.
	/// </summary>
	protected StorageObject? ToStorageObject(FileSystemItem? objectInfo, StorageObjectId? directoryId = null)
		=> objectInfo == null
			? null
			: objectInfo.IsDirectory
				? ToStorageDirectory(objectInfo, directoryId)
				: objectInfo.IsFile
					? ToStorageFile(objectInfo, directoryId)
			: null;

	/// <summary>
	/// Throws at once if the token is already cancelled. Otherwise, cancelling calls Abort on the
	/// client to break a blocked operation. Errors from Abort are only logged, so they do not
	/// surface from the token's Cancel call. Callers must dispose the returned registration when
	/// the operation ends.
	/// </summary>
	protected IDisposable RegisterAbort(TFtpClient ftpClient, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		return cancellationToken.Register(() =>
		{
			try
			{
				ftpClient.Abort();
			}
			catch (Exception e)
			{
				Logger?.LogWarning(e, "Failed to abort async FTP operation.");
			}
		});
	}

	/// <summary>
	/// Overridable so derived handlers can add their own liveness check. A throw here makes
	/// ConnectAsync drop and replace the cached client.
	/// </summary>
	protected virtual void CheckConnectionState(TFtpClient client)
	{
		client.CheckConnectionState();
	}

	/// <summary>
	/// Reuses the cached client after checking it is alive, or connects a new one. Connection
	/// failures that are not storage exceptions or cancellations are wrapped as
	/// StorageConnectionException. The connect is retried only for timeouts and a few listed client
	/// statuses, and gives up after CONNECTION_ATTEMPT_COUNT attempts. On first use it also records
	/// the initial directory; if that read fails, the new client is disposed so the next call
	/// starts over.
	/// </summary>
	protected async Task<TFtpClient> ConnectAsync(CancellationToken cancellationToken)
	{
		if (_ftpClient != null)
		{
			try
			{
				CheckConnectionState(_ftpClient);
			}
			catch (Exception e)
			{
				Logger?.LogWarning(e, "CheckConnectionState failed.");
				DisposeClient(Interlocked.Exchange(ref _ftpClient, null));
			}
		}

		var connectionAttemptNumber = 1;
		while (_ftpClient == null)
		{
			try
			{
				try
				{
					_ftpClient ??= await DoConnectAsync(cancellationToken).ConfigureAwait(false);
				}
				catch (Exception e) when (e is not StorageException && !e.IsCancellationException(cancellationToken))
				{
					throw new StorageConnectionException(e);
				}
			}
			catch (StorageConnectionException e)
			{
				bool canRetry = false;
				Exception? exceptionToLog = null;

				// A storage exception other than StorageConnectionException thrown by
				// DoConnectAsync never reaches this handler and therefore is never retried.
				if (e.InnerException is TimeoutException)
				{
					canRetry = true;
				}
				else if (e.InnerException is FtpException ftpException)
				{
					exceptionToLog = ftpException;
					canRetry = ftpException.Status == (FtpExceptionStatus)12
						|| ftpException.Status == (FtpExceptionStatus)3
						|| ftpException.Status == (FtpExceptionStatus)6
						|| ftpException.Status == (FtpExceptionStatus)0;
				}
				else if (e.InnerException is SftpException sftpException)
				{
					exceptionToLog = sftpException;
					canRetry = sftpException.Status == (SftpExceptionStatus)9
						|| sftpException.Status == (SftpExceptionStatus)3
						|| sftpException.Status == (SftpExceptionStatus)5
						|| sftpException.Status == (SftpExceptionStatus)0;
				}

				if (canRetry && connectionAttemptNumber < CONNECTION_ATTEMPT_COUNT)
				{
					await Task.Delay(GetDelayByAttemptNumber(connectionAttemptNumber), cancellationToken).ConfigureAwait(false);
					++connectionAttemptNumber;
					// The attempt number has already been incremented here, so the log names the
					// attempt about to be made; the first retry is logged as #2.
					Logger?.LogWarning(exceptionToLog ?? e, "Retry connection after failure. Attempt #{attemptNumber}", connectionAttemptNumber);
				}
				else
				{
					throw;
				}
			}
		}

		// Runs only once per handler lifetime, because later reconnections keep the recorded
		// initial path.
		if (_initialPath == null)
		{
			try
			{
				using (RegisterAbort(_ftpClient, cancellationToken))
				{
					_initialPath = await _ftpClient.GetCurrentDirectoryAsync(cancellationToken).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				DisposeClient(Interlocked.Exchange(ref _ftpClient, null));
				throw new StorageConnectionException(new Exception(FtpStrings.ERROR_InitialPathFailed, e));
			}
		}

		return _ftpClient;
	}

	/// <summary>
	/// Settings paths starting with '/' are used as they are. Any other path is appended to the
	/// initial directory, which requires ConnectAsync to have run first. A single trailing '/' is
	/// removed unless the root is "/" itself. For example, "data" with initial path "/home/user"
	/// gives "/home/user/data", and "/srv/" gives "/srv".
	/// </summary>
	protected string GetAbsoluteRootPath()
	{
		string rootPath;

		if (_storageSettings.Path.StartsWith(DirectorySeparatorChar))
		{
			rootPath = _storageSettings.Path;
		}
		else
		{
			if (_initialPath is null)
				throw new InvalidOperationException("First you need to initialize the initial path.");

			rootPath = _initialPath;
			if (!rootPath.EndsWith(DirectorySeparatorChar))
				rootPath += DirectorySeparatorChar;
			rootPath += _storageSettings.Path;
		}

		if (rootPath.Length > 1 && rootPath[rootPath.Length - 1] == DirectorySeparatorChar)
		{
			rootPath = rootPath[..^1];
		}

		return rootPath;
	}

	/// <summary>
	/// Changes directory one segment at a time instead of jumping to the full path. It keeps the
	/// leading segments that match, climbs with ".." out of the rest, then descends. For example,
	/// moving from "/home/user" to "/home/data/db" keeps "home", goes up once, then enters "data"
	/// and "db".
	/// </summary>
	protected async Task GoToDirectoryAsync(TFtpClient ftpClient, StorageObjectId directoryId, CancellationToken cancellationToken)
	{
		// test all normalized path components are valid paths, in which case also the whole path must be valid

		var targetPath = ToStorageAbsolutePath(directoryId.RelativePath, true);

		try
		{
			using (RegisterAbort(ftpClient, cancellationToken))
			{
				var currentPath = await ftpClient.GetCurrentDirectoryAsync().ConfigureAwait(false);
				cancellationToken.ThrowIfCancellationRequested();

				if (currentPath != targetPath)
				{
					Logger?.LogTrace("Current directory: \"{current}\", target directory: \"{target}\".", currentPath, targetPath);

					var pathSeparatorChar = DirectorySeparatorChar;
					// Empty entries are dropped, so doubled or trailing separators do not create
					// extra levels to climb or descend.
					var targetPathSegments = targetPath.Split(pathSeparatorChar, StringSplitOptions.RemoveEmptyEntries);
					var currentPathSegments = currentPath.Split(pathSeparatorChar, StringSplitOptions.RemoveEmptyEntries);

					currentPath = String.Empty;

					var currentLevel = 0;
					for (var i = 0; i < currentPathSegments.Length && i < targetPathSegments.Length && currentPathSegments[i] == targetPathSegments[i]; i++)
					{
						currentPath += pathSeparatorChar + currentPathSegments[i];
						currentLevel++;
					}

					for (var i = currentLevel; i < currentPathSegments.Length; i++)
					{
						await ftpClient.ChangeDirectoryAsync("..").ConfigureAwait(false);
						cancellationToken.ThrowIfCancellationRequested();
					}

					for (var i = currentLevel; i < targetPathSegments.Length; i++)
					{
						var targetPathSegment = targetPathSegments[i];

						// currentPath grows as each segment is entered, so a not-found error names
						// the deepest directory the client tried to enter.
						currentPath += pathSeparatorChar + targetPathSegment;

						try
						{
							await ftpClient.ChangeDirectoryAsync(targetPathSegment).ConfigureAwait(false);
							cancellationToken.ThrowIfCancellationRequested();
						}
						catch (SftpException e) when (e.ProtocolCode == SFTP_ERROR_NO_SUCH_FILE)
						{
							throw CreateDirectoryNotFoundException(currentPath, e);
						}
						catch (FtpException e) when (e.ProtocolCode == FTP_ERROR_NO_SUCH_FILE_OR_ACCESS_DENIED)
						{
							throw CreateDirectoryNotFoundException(currentPath, e);
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			// A non-storage failure caused by cancellation is reported as cancellation. Anything
			// else is rethrown as it is.
			if (e is not StorageException)
			{
				cancellationToken.ThrowIfCancellationRequested();
			}
			throw;
		}
	}

	/// <summary>
	/// The order here is the order GetFileChecksumAsync tries them in, so CRC32 is preferred
	/// whenever the server supports it.
	/// </summary>
	protected static IEnumerable<ChecksumAlgorithm> EnumerateKnownFtpChecksumAlgorithms()
	{
		yield return ChecksumAlgorithm.Crc32;
		yield return ChecksumAlgorithm.Md5;
		yield return ChecksumAlgorithm.Sha1;
	}

	/// <summary>
	/// Asks the server for each known algorithm that has not yet been refused and keeps the first
	/// answer. Separators "-" are stripped from the returned hex, and the value is paired with a
	/// factory for the matching local hash. Refusals with the specific "unsupported" statuses are
	/// remembered and skipped later; any other failure is logged and rethrown. The result is null
	/// when the client is neither Ftp nor Sftp, or when no algorithm yields a value.
	/// </summary>
	protected virtual async Task<FtpFileChecksum?> GetFileChecksumAsync(TFtpClient client, string fileName, CancellationToken cancellationToken)
	{
		FtpFileChecksum? result = null;

		var ftpClient = client as Ftp;
		var sftpClient = client as Sftp;
		if (ftpClient != null || sftpClient != null)
		{
			foreach (var checksumAlgorithm in EnumerateKnownFtpChecksumAlgorithms())
			{
				if (!_unsupportderChecksumAlgorithms.Contains(checksumAlgorithm))
				{
					try
					{
						using (RegisterAbort(client, cancellationToken))
						{
							Checksum? checksum = null;

							if (ftpClient != null)
							{
								checksum = await ftpClient.GetChecksumAsync(fileName, checksumAlgorithm).ConfigureAwait(false);
							}
							else if (sftpClient != null)
							{
								checksum = await sftpClient.GetChecksumAsync(fileName, checksumAlgorithm).ConfigureAwait(false);
							}

							if (checksum.HasValue)
							{
								var fileChecksum = checksum.Value.Value.Replace(@"-", String.Empty);
								result = checksumAlgorithm
								         switch
								         {
									         ChecksumAlgorithm.Crc32 => new FtpFileChecksum(fileChecksum, () => CRC32.Create()),
									         ChecksumAlgorithm.Md5 => new FtpFileChecksum(fileChecksum, () => CustomMD5.Create()),
									         ChecksumAlgorithm.Sha1 => new FtpFileChecksum(fileChecksum, () => SHA1.Create()),
									         _ => null
								         };

								if (result != null)
								{
									break;
								}
							}
						}
					}
					catch (FtpException e) when (e.ProblemType == TransferProblemType.None && e.Status == (FtpExceptionStatus)14)
					{
						Logger?.LogWarning(e, "Failed to get checksum. Algorithm: \"{algorithm}\".", checksumAlgorithm);
						_unsupportderChecksumAlgorithms.Add(checksumAlgorithm);
					}
					catch (SftpException e) when (e.ProblemType == TransferProblemType.None && e.Status == (SftpExceptionStatus)4
					                                                                        && e.ProtocolCode == SFTP_ERROR_OP_UNSUPPORTED)
					{
						Logger?.LogWarning(e, "Failed to get checksum. Algorithm: \"{algorithm}\".", checksumAlgorithm);
						_unsupportderChecksumAlgorithms.Add(checksumAlgorithm);
					}
					catch (Exception e)
					{
						Logger?.LogError(e, "Failed to get checksum. Algorithm: \"{algorithm}\".", checksumAlgorithm);
						cancellationToken.ThrowIfCancellationRequested();
						throw;
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Pairs the hex digest reported by the server with a way to create the matching hash
	/// algorithm, so the local copy can be hashed the same way. Each GetHashAlgorithm call creates
	/// a new instance, which the caller must dispose.
	/// </summary>
	protected class FtpFileChecksum
	{
		private readonly Func<HashAlgorithm> _createHashAlgorithm;

		public FtpFileChecksum(string checksum, Func<HashAlgorithm> createHashAlgorithm)
		{
			Checksum = checksum;
			_createHashAlgorithm = createHashAlgorithm;
		}

		public string Checksum { get; }

		public HashAlgorithm GetHashAlgorithm()
		{
			return _createHashAlgorithm();
		}
	}

	protected class FtpFile : StorageFile
	{
		public FtpFile(string relativePath, long length) : base(relativePath, length)
		{
		}
	}

	/// <summary>
	/// Carries the checksum fetched during a transfer, so a later integrity check can skip asking
	/// the server again.
	/// </summary>
	protected class FtpFileWithChecksum : FtpFile
	{
		public FtpFileWithChecksum(string relativePath, long length) : base(relativePath, length)
		{
		}

		public FtpFileChecksum? Checksum { get; init; }
	}

	/// <summary>
	/// Snapshot of the proxy settings taken at construction; properties are read-only afterwards.
	/// The bypass list is copied into a new array rather than kept as the caller's sequence.
	/// </summary>
	protected abstract class RebexProxySettings<TProxyType, TProxyAuthenticationMethod> : IRebexProxySettings<TProxyType, TProxyAuthenticationMethod>
		where TProxyType : Enum where TProxyAuthenticationMethod : Enum
	{
		protected RebexProxySettings(IRebexProxySettings<TProxyType, TProxyAuthenticationMethod> proxySettings)
		{
			Host = proxySettings.Host;
			Port = proxySettings.Port;
			ProxyType = proxySettings.ProxyType;
			AuthenticationMethod = proxySettings.AuthenticationMethod;
			BypassList = proxySettings.BypassList?.ToArray();
			BypassProxyOnLocal = proxySettings.BypassProxyOnLocal;
			SendRetryTimeout = proxySettings.SendRetryTimeout;
			LocalPortMin = proxySettings.LocalPortMin;
			LocalPortMax = proxySettings.LocalPortMax;
			Encoding = proxySettings.Encoding;
			UserName = proxySettings.UserName;
			Domain = proxySettings.Domain;
			Password = proxySettings.Password;
			HttpUserAgent = proxySettings.HttpUserAgent;
			SendBufferSize = proxySettings.SendBufferSize;
			ReceiveBufferSize = proxySettings.ReceiveBufferSize;
		}

		public string Host { get; }

		public int Port { get; }

		public TProxyType ProxyType { get; }

		public TProxyAuthenticationMethod AuthenticationMethod { get; }

		public IEnumerable<string>? BypassList { get; }

		public bool BypassProxyOnLocal { get; }

		public int SendRetryTimeout { get; }

		public int? LocalPortMin { get; }

		public int? LocalPortMax { get; }

		public Encoding Encoding { get; }

		public string UserName { get; }

		public string Domain { get; }

		public string Password { get; }

		public string HttpUserAgent { get; }

		public int? SendBufferSize { get; }

		public int? ReceiveBufferSize { get; }
	}

	/// <summary>
	/// Immutable copy of the connection settings. Path has '/' replaced with the separator the
	/// derived class passes in. Derived classes assign ProxySettings themselves.
	/// </summary>
	protected abstract class FtpSettingsBase<IProxySettings> : IFtpSettingsBase<IProxySettings>, IFtpSettingsBase, IStorageSettingsBase
	{
		protected FtpSettingsBase(IFtpSettingsBase storageSettings, char directorySeparatorChar)
		{
			ServerName = storageSettings.ServerName;
			ServerPort = storageSettings.ServerPort;
			UserName = storageSettings.UserName;
			Password = storageSettings.Password;
			Encoding = storageSettings.Encoding;
			MaxTransferSpeed = storageSettings.MaxTransferSpeed;
			ValidateFileChecksum = storageSettings.ValidateFileChecksum;
			Timeout = storageSettings.Timeout;
			UseLargeBuffers = storageSettings.UseLargeBuffers;
			KeepAliveDuringTransferInterval = storageSettings.KeepAliveDuringTransferInterval;
			Path = storageSettings.Path.Replace(DirectorySeparatorChar, directorySeparatorChar);
		}

		public string ServerName { get; }

		public int ServerPort { get; }

		public string Path { get; init; }

		public bool ValidateFileChecksum { get; }

		public string UserName { get; }

		public string Password { get; }

		public Encoding Encoding { get; }

		public int? MaxTransferSpeed { get; }

		public int Timeout { get; }

		public bool UseLargeBuffers { get; }

		public int? KeepAliveDuringTransferInterval { get; }

		public IProxySettings ProxySettings { get; protected set; }
	}

	protected virtual void DisposeClient(TFtpClient? client)
	{
		client?.Dispose();
	}

	/// <summary>
	/// The exchange leaves the field null, so a second Dispose finds nothing to dispose.
	/// </summary>
	public override void Dispose()
	{
		DisposeClient(Interlocked.Exchange(ref _ftpClient, null));

		base.Dispose();
	}

	/// <summary>
	/// Object names are checked with file-system file-name rules, both here and in the next method,
	/// and IsPathValid applies the same rules to each path segment.
	/// </summary>
	protected override Regex GetReservedObjectNamesRegex()
	{
		return FileUtils.GetReservedFileNamesRegex();
	}

	protected override Regex GetInvalidObjectNameCharsRegex()
	{
		return FileUtils.GetInvalidFileNameCharsRegex();
	}

	protected override IStorageSettingsBase GetStorageSettings()
	{
		return _storageSettings;
	}

	protected override string DoGetRootPath()
	{
		return _storageSettings.Path;
	}

	/// <summary>
	/// Shows the absolute server path when it can be computed, otherwise the relative path. Because
	/// TryToStorageAbsolutePath swallows its errors, this method never throws on a bad path.
	/// </summary>
	protected override string DoGetObjectDisplayPath(StorageObjectId objectId)
	{
		return TryToStorageAbsolutePath(objectId.RelativePath, out var absolutePath)
			? absolutePath
			: objectId.RelativePath;
	}

	/// <summary>
	/// Connects only when the initial path is still unknown, because that is the one value here
	/// that needs the server.
	/// </summary>
	protected override async Task<StorageLocationInfo?> DoGetLocationInfoAsync(CancellationToken cancellationToken)
	{
		if (_initialPath == null)
		{
			await ConnectAsync(cancellationToken).ConfigureAwait(false);
		}
		return new StorageLocationInfo(
				("server", _storageSettings.ServerName),
				("port", _storageSettings.ServerPort.ToString("d")),
				("user", _storageSettings.UserName),
				("initial_path", _initialPath!)
			);
	}

	/// <summary>
	/// Queries nothing from the server: total and free size stay null, and only the fixed maximum
	/// file size is reported.
	/// </summary>
	protected override Task<IStorageMetadata?> DoGetMetadataAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult<IStorageMetadata?>(new FtpMetadata());
	}

	/// <summary>
	/// The enumeration gets no cancellation token here; a token passed to WithCancellation on the
	/// result reaches the iterator through EnumeratorCancellation.
	/// </summary>
	public override IAsyncEnumerable<StorageObject> EnumerateObjectsAsync(StorageObjectId directoryId, string? draftMask = null,
		StorageObjectTypeEnum objectTypes = StorageObjectTypeEnum.Any)
	{
		return DoEnumerateObjectsAsync(directoryId, draftMask, objectTypes, default);
	}

	/// <summary>
	/// Connects, moves into the directory, and lists it once before yielding anything, so the whole
	/// listing is held in memory. Items are then converted and filtered by objectTypes. Failures
	/// that are neither storage exceptions nor cancellations are wrapped as
	/// StorageUnexpectedException.
	/// </summary>
	private async IAsyncEnumerable<StorageObject> DoEnumerateObjectsAsync(StorageObjectId directoryId, string? draftMask, StorageObjectTypeEnum objectTypes,
		[EnumeratorCancellation] CancellationToken cancellationToken = default)
	{
		var parameters = new
		{
			This = this,
			directoryId,
			objectTypes,
			cancellationToken
		};

		TFtpClient ftpClient;
		try
		{
			ftpClient = await ConnectAsync(parameters.cancellationToken).ConfigureAwait(false);
			await GoToDirectoryAsync(ftpClient, parameters.directoryId, parameters.cancellationToken).ConfigureAwait(false);
		}
		catch (Exception e)
		{
			if (!e.IsCancellationException(parameters.cancellationToken) && e is not StorageException)
			{
				throw new StorageUnexpectedException(e);
			}
			throw;
		}

		FileSystemItemCollection items;
		using (RegisterAbort(ftpClient, parameters.cancellationToken))
		{
			var fileSet = new FileSet(String.Empty, DirectorySeparatorChar);
			{
				fileSet.ContainingDirectoriesIncluded = true;
				fileSet.Include(draftMask.NotNullOrEmpty("*"), TraversalMode.NonRecursive);
			}

			try
			{
				items = await ftpClient.GetItemsAsync(fileSet).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				if (!e.IsCancellationException(parameters.cancellationToken) && e is not StorageException)
				{
					parameters.cancellationToken.ThrowIfCancellationRequested();
					throw new StorageUnexpectedException(e);
				}
				throw;
			}
			parameters.cancellationToken.ThrowIfCancellationRequested();
		}

		foreach (var fileSystemItem in items.OfType<FileSystemItem>())
		{
			StorageObject? obj;
			
			try
			{
				// An item whose Name equals its Path came back relative to the current directory,
				// so it is placed under directoryId; otherwise its absolute path is mapped back
				// through the root.
				obj = (fileSystemItem.Name == fileSystemItem.Path)
					? ToStorageObject(fileSystemItem, parameters.directoryId)
					: ToStorageObject(fileSystemItem);
				if (obj != null && !parameters.objectTypes.HasFlag(obj.ObjectType))
				{
					obj = null;
				}
			}
			catch (Exception e)
			{
				if (!e.IsCancellationException(parameters.cancellationToken) && e is not StorageException)
				{
					throw new StorageUnexpectedException(e);
				}
				throw;
			}
			parameters.cancellationToken.ThrowIfCancellationRequested();

			if (obj != null)
			{
				yield return obj;
			}
		}
	}

	/// <summary>
	/// Lists the parent directory for the single name and returns every matching object, which may
	/// be none. The root has no parent to list, so it is answered directly, and only when a
	/// directory is expected.
	/// </summary>
	protected override async Task<IEnumerable<StorageObject>> DoGetObjectInfoAsync(StorageObjectId objectId, StorageObjectTypeEnum expectedObjectType, CancellationToken cancellationToken)
	{
		var objectName = StorageObjectId.GetObjectName(objectId);
		IEnumerable<StorageObject> objectInfo;
		var directoryId = StorageObjectId.GetParentDirectory(objectId);

		try
		{
			var ftpClient = await ConnectAsync(cancellationToken).ConfigureAwait(false);
			await GoToDirectoryAsync(ftpClient, directoryId, cancellationToken).ConfigureAwait(false);

			if (objectId == StorageObjectId.RootDirectory)
			{
				objectInfo = expectedObjectType.HasFlag(StorageObjectTypeEnum.Directory)
					? new[] { new FtpDirectory(objectId.RelativePath) }
					: Array.Empty<StorageObject>();
			}
			else
			{
				using (RegisterAbort(ftpClient, cancellationToken))
				{
					// Asks the client to stop the listing as soon as the wanted name arrives,
					// which saves reading the rest of a large directory.
					EventHandler<ListItemReceivedEventArgs> callback = (sender, eventArgs) =>
					{
						var item = eventArgs.Item;
						if (item.Name == objectName)
						{
							eventArgs.Abort();
						}
					};

					FileSet fileSet = new FileSet(string.Empty, DirectorySeparatorChar);
					fileSet.Include(objectName, TraversalMode.NonRecursive);
					ftpClient.ListItemReceived += callback;

					FileSystemItemCollection items;
					try
					{
						items = await ftpClient.GetItemsAsync(fileSet).ConfigureAwait(false);
						cancellationToken.ThrowIfCancellationRequested();
					}
					finally
					{
						ftpClient.ListItemReceived -= callback;
					}

					// The exact-name filter is still needed, because the include pattern may match
					// more than the one name. ToArray runs the conversions inside the try, so
					// their errors are wrapped like the other failures.
					objectInfo = items
						.OfType<FileSystemItem>()
						.Where(item => item.Name == objectName)
						.Select(obj => ToStorageObject(obj))
						.OfType<StorageObject>()
						.ToArray(); // force to evaluate enumeration
				}
			}
		}
		catch (Exception e)
		{
			if (!e.IsCancellationException(cancellationToken) && e is not StorageException)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw new StorageUnexpectedException(e);
			}
			throw;
		}

		return objectInfo;
	}

	/// <summary>
	/// Returns the existing directory if one with that name is already present, and fails if a file
	/// holds the name; otherwise it creates the directory. Repeated calls with the same name
	/// therefore succeed.
	/// </summary>
	protected override async Task<StorageDirectory> DoCreateDirectoryAsync(StorageObjectId directoryId, string directoryName,
		CancellationToken cancellationToken)
	{
		var parameters = new
		{
			This = this,
			directoryName
		};
		var relativePath = StorageObjectId.BuildNormalizedRelativePath(directoryId.RelativePath, parameters.directoryName);

		try
		{
			var ftpClient = await ConnectAsync(cancellationToken).ConfigureAwait(false);
			await GoToDirectoryAsync(ftpClient, directoryId, cancellationToken).ConfigureAwait(false);

			using (RegisterAbort(ftpClient, cancellationToken))
			{
				EventHandler<ListItemReceivedEventArgs> callback = (sender, eventArgs) =>
				{
					var item = eventArgs.Item;
					if (item.Name == parameters.directoryName)
					{
						eventArgs.Abort();
					}
				};

				FileSystemItemCollection items;
				try
				{
					ftpClient.ListItemReceived += callback;
					var fileSet = new FileSet(String.Empty, DirectorySeparatorChar);
					{
						fileSet.Include(parameters.directoryName, TraversalMode.NonRecursive);
					}
					items = await ftpClient.GetItemsAsync(fileSet).ConfigureAwait(false);
				}
				finally
				{
					ftpClient.ListItemReceived -= callback;
				}
				cancellationToken.ThrowIfCancellationRequested();

				var storageObject = items.OfType<FileSystemItem>()
					.Where(item => item.Name == parameters.directoryName)
					.Select(obj => ToStorageObject(obj))
					.OfType<StorageObject>()
					.FirstOrDefault();
				if (storageObject is StorageFile)
				{
					throw new StorageUnexpectedException(String.Format(FtpStrings.ERROR_FileWithSameNameExists1, storageObject.ObjectId.RelativePath));
				}
				else if (storageObject is StorageDirectory exitsDirectory)
				{
					return exitsDirectory;
				}
				else
				{
					await ftpClient.CreateDirectoryAsync(parameters.directoryName).ConfigureAwait(false);
					cancellationToken.ThrowIfCancellationRequested();

					return new FtpDirectory(relativePath);
				}
			}
		}
		catch (SftpException e) when (e.ProtocolCode == SFTP_ERROR_PERMISSION_DENIED)
		{
			throw CreateAccessDeniedException(directoryId, e);
		}
		catch (Exception e)
		{
			if (!e.IsCancellationException(cancellationToken) && e is not StorageException)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw new StorageUnexpectedException(e);
			}
			else
			{
				throw;
			}
		}
	}

	/// <summary>
	/// Both the SFTP no-such-file code and the FTP 550 reply become a file-not-found error for the
	/// requested file.
	/// </summary>
	protected override async Task DoDeleteFileAsync(StorageObjectId fileId, CancellationToken cancellationToken)
	{
		var directoryId = StorageObjectId.GetParentDirectory(fileId);
		string fileName = StorageObjectId.GetObjectName(fileId);

		try
		{
			var ftpClient = await ConnectAsync(cancellationToken).ConfigureAwait(false);
			await GoToDirectoryAsync(ftpClient, directoryId, cancellationToken).ConfigureAwait(false);
			ftpClient.DeleteFile(fileName);
		}
		catch (SftpException e) when (e.ProtocolCode == SFTP_ERROR_NO_SUCH_FILE)
		{
			throw CreateFileNotFoundException(fileId, e);
		}
		catch (FtpException e) when (e.ProtocolCode == FTP_ERROR_NO_SUCH_FILE_OR_ACCESS_DENIED)
		{
			throw CreateFileNotFoundException(fileId, e);
		}
		catch (Exception e)
		{
			if (!e.IsCancellationException(cancellationToken) && e is not StorageException)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw new StorageUnexpectedException(e);
			}
			else
			{
				throw;
			}
		}
	}

	/// <summary>
	/// Downloads with resume: the progress callback adds each chunk to transferred, and every retry
	/// repositions the stream to that offset and asks the server to resume there, so targetStream
	/// must be seekable. The server checksum is requested only once, before the first transfer. The
	/// returned file's length is the byte count actually received.
	/// </summary>
	protected override async Task<StorageFile> DoDownloadFileAsync(Stream targetStream, StorageFile file, Func<long, CancellationToken, Task>? downloadProgress,
		CancellationToken cancellationToken)
	{
		var parameters = new
		{
			This = this,
			downloadProgress,
			cancellationToken
		};

		StorageFile? result = null;

		long transferred = 0;
		var attemptNumber = 1;

		var directoryId = StorageObjectId.GetParentDirectory(file.ObjectId);
		string fileName = StorageObjectId.GetObjectName(file.ObjectId);

		try
		{
			FtpFileChecksum? checksum = null;
			var requstChecksum = _storageSettings.ValidateFileChecksum;

			do
			{
				try
				{
					var ftpClient = await ConnectAsync(parameters.cancellationToken).ConfigureAwait(false);
					await GoToDirectoryAsync(ftpClient, directoryId, parameters.cancellationToken).ConfigureAwait(false);

					if (requstChecksum)
					{
						checksum = await GetFileChecksumAsync(ftpClient, fileName, parameters.cancellationToken).ConfigureAwait(false);
						requstChecksum = false;
					}

					EventHandler<TransferProgressChangedEventArgs> callback = async (sender, eventArgs) =>
					{
						var count = eventArgs.BytesSinceLastEvent;
						if (count != 0L)
						{
							// Any received bytes reset the attempt counter, so GetMaxRetries
							// limits consecutive attempts without progress rather than the total
							// number of attempts.
							attemptNumber = 1;
							Interlocked.Add(ref transferred, count);
							await parameters.downloadProgress!(count, parameters.cancellationToken).ConfigureAwait(false);
						}
					};

					try
					{
						ftpClient.TransferProgressChanged += callback;

						using (RegisterAbort(ftpClient, parameters.cancellationToken))
						{
							targetStream.Position = transferred;
							await ftpClient.GetFileAsync(fileName, targetStream, transferred).ConfigureAwait(false);
						}
					}
					finally
					{
						ftpClient.TransferProgressChanged -= callback;
					}

					result = _storageSettings.ValidateFileChecksum
						? new FtpFileWithChecksum(file.ObjectId.RelativePath, transferred) { Checksum = checksum }
						: new FtpFile(file.ObjectId.RelativePath, transferred);
				}
				catch (SftpException e) when (e.ProtocolCode == SFTP_ERROR_NO_SUCH_FILE)
				{
					throw CreateFileNotFoundException(file.ObjectId, e);
				}
				catch (FtpException e) when (e.ProtocolCode == FTP_ERROR_NO_SUCH_FILE_OR_ACCESS_DENIED)
				{
					throw CreateFileNotFoundException(file.ObjectId, e);
				}
				catch (Exception e)
				{
					parameters.cancellationToken.ThrowIfCancellationRequested();
					// Storage exceptions, including the not-found errors raised just above, are
					// never retried.
					if (attemptNumber >= GetMaxRetries()
					    || e is StorageException)
					{
						throw;
					}
					await Task.Delay(GetDelayByAttemptNumber(attemptNumber), parameters.cancellationToken).ConfigureAwait(false);
					++attemptNumber;
				}
			}
			while (result == null);
		}
		catch (Exception e)
		{
			if (!e.IsCancellationException(parameters.cancellationToken) && e is not StorageException)
			{
				parameters.cancellationToken.ThrowIfCancellationRequested();
				throw new StorageUnexpectedException(e);
			}
			else
			{
				throw;
			}
		}

		return result!;
	}

	/// <summary>
	/// Uploads with resume, using the same progress and retry scheme as the download.
	/// uploadCompleted keeps a finished upload from being sent again when only the later checksum
	/// request fails, so a retry then just reconnects and fetches the checksum.
	/// </summary>
	protected override async Task<StorageFile> DoUploadFileAsync(FileUploadInfo fileUploadInfo, Func<long, CancellationToken, Task>? uploadProgress,
		CancellationToken cancellationToken)
	{
		var parameters = new
		{
			This = this,
			uploadProgress,
			cancellationToken
		};

		StorageFile? result = null;

		var sourceStream = fileUploadInfo.SourceStream;
		var directory = fileUploadInfo.Directory;
		var fileName = fileUploadInfo.FileName;

		long transferred = 0;
		var attemptNumber = 1;

		var uploadCompleted = false;
		try
		{
			do
			{
				try
				{
					EventHandler<TransferProgressChangedEventArgs> callback = async (sender, eventArgs) =>
					{
						var count = eventArgs.BytesSinceLastEvent;
						if (count != 0L)
						{
							attemptNumber = 1;
							Interlocked.Add(ref transferred, count);
							await parameters.uploadProgress!(count, parameters.cancellationToken).ConfigureAwait(false);
						}
					};

					var ftpClient = await ConnectAsync(parameters.cancellationToken).ConfigureAwait(false);

					await GoToDirectoryAsync(ftpClient, directory.ObjectId, parameters.cancellationToken).ConfigureAwait(false);

					if (!uploadCompleted)
					{
						try
						{
							ftpClient.TransferProgressChanged += callback;

							using (RegisterAbort(ftpClient, parameters.cancellationToken))
							{
								// Resuming requires a seekable source: the stream is moved to the
								// number of bytes already confirmed, and the same offset is passed
								// to the server.
								sourceStream.Position = transferred;
								await ftpClient.PutFileAsync(sourceStream, fileName, transferred, -1).ConfigureAwait(false);
								uploadCompleted = true;
								parameters.cancellationToken.ThrowIfCancellationRequested();
							}

						}
						finally
						{
							ftpClient.TransferProgressChanged -= callback;
						}
					}

					if (_storageSettings.ValidateFileChecksum)
					{
						var checksum = await GetFileChecksumAsync(ftpClient, fileName, parameters.cancellationToken).ConfigureAwait(false);
						result = new FtpFileWithChecksum(
							StorageObjectId.BuildNormalizedRelativePath(directory.ObjectId.RelativePath, fileName),
							transferred) { Checksum = checksum };
					}
					else
						result = new FtpFile(StorageObjectId.BuildNormalizedRelativePath(directory.ObjectId.RelativePath, fileName),
							transferred);
				}
				catch (Exception e)
				{
					parameters.cancellationToken.ThrowIfCancellationRequested();
					if (attemptNumber >= GetMaxRetries()
					    || e is StorageException)
					{
						throw;
					}
					await Task.Delay(GetDelayByAttemptNumber(attemptNumber), parameters.cancellationToken).ConfigureAwait(false);
					++attemptNumber;
				}
			}
			while (result == null);
		}
		catch (Exception e)
		{
			if (!e.IsCancellationException(parameters.cancellationToken) && e is not StorageException)
			{
				parameters.cancellationToken.ThrowIfCancellationRequested();
				throw new StorageUnexpectedException(e);
			}
			else
			{
				throw;
			}
		}

		return result;
	}

	/// <summary>
	/// Uses the file as given when it is already an FtpFile; otherwise it looks the file up on the
	/// server. A missing file, or one that comes back as another type, raises file-not-found before
	/// the size check in the base class.
	/// </summary>
	protected override async Task<CheckFileIntegrityResult> DoCheckFileSizeAsync(Stream localStream, StorageFile remoteFile, CancellationToken cancellationToken)
	{
		var remoteFileInfo = remoteFile is FtpFile ftpFile
			? ftpFile
			: await this.GetFileInfoAsync(remoteFile.ObjectId, cancellationToken).ConfigureAwait(false) as FtpFile
			  ?? throw CreateFileNotFoundException(remoteFile.ObjectId, default);

		var checkResult = await base.DoCheckFileSizeAsync(localStream, remoteFileInfo, cancellationToken).ConfigureAwait(false);

		return checkResult;
	}

	/// <summary>
	/// Stays skipped unless forced or enabled in settings. The checksum carried by an
	/// FtpFileWithChecksum is used as it is, even if null; other files get a server checksum
	/// request with retries. A null checksum leaves the result skipped and only logs a warning.
	/// Otherwise the whole local stream is hashed and compared, ignoring case, with the server's
	/// hex value, and a mismatch throws a checksum exception.
	/// </summary>
	protected override async Task<CheckFileIntegrityResult> DoCheckFileChecksumAsync(Stream localStream, StorageFile remoteFile, bool forcibly,
		SimpleProgressDelegate? validationProgress, CancellationToken cancellationToken)
	{
		var result = new CheckFileIntegrityResult() { Skipped = true };
		if ((forcibly || _storageSettings.ValidateFileChecksum))
		{
			try
			{
				var ftpFileWithChecksum = remoteFile as FtpFileWithChecksum;
				FtpFileChecksum? fileChecksum;
				if (ftpFileWithChecksum != null)
				{
					fileChecksum = ftpFileWithChecksum.Checksum;
				}
				else
				{
					var attemptNumber = 1;

					var directoryId = StorageObjectId.GetParentDirectory(remoteFile.ObjectId);
					string fileName = StorageObjectId.GetObjectName(remoteFile.ObjectId);

					do
					{
						try
						{
							var ftpClient = await ConnectAsync(cancellationToken).ConfigureAwait(false);
							await GoToDirectoryAsync(ftpClient, directoryId, cancellationToken).ConfigureAwait(false);
							fileChecksum = await GetFileChecksumAsync(ftpClient, fileName, cancellationToken).ConfigureAwait(false);
							break;
						}
						catch (SftpException e) when (e.ProtocolCode == SFTP_ERROR_NO_SUCH_FILE)
						{
							throw CreateFileNotFoundException(remoteFile.ObjectId, e);
						}
						catch (FtpException e) when (e.ProtocolCode == FTP_ERROR_NO_SUCH_FILE_OR_ACCESS_DENIED)
						{
							throw CreateFileNotFoundException(remoteFile.ObjectId, e);
						}
						catch (Exception e)
						{
							cancellationToken.ThrowIfCancellationRequested();
							if (attemptNumber >= GetMaxRetries()
							    || e is StorageException)
							{
								throw;
							}
							await Task.Delay(GetDelayByAttemptNumber(attemptNumber), cancellationToken).ConfigureAwait(false);
							++attemptNumber;
						}
					}
					while (true);
				}

				if (fileChecksum == null)
				{
					Logger?.LogWarning("Checksum is either not specified or is of an unsupported type.");
				}
				else
				{
					result.Skipped = false;

					// The hash covers bytes 0 to Length of the local stream, whatever its current
					// position.
					var total = localStream.Length;
					long completed = 0;

					using (var hashAlgorithm = fileChecksum.GetHashAlgorithm())
					{
						Logger?.LogDebug("Checksum type {hashAlgorithm}.", hashAlgorithm);
						using (var tmpStream = new StreamRangeAsyncReader(localStream, null, 0, total,
							progress: (progress, ct) =>
							{
								completed += progress;
								// Progress is a percentage: with a total of 200 bytes and 50
								// completed it reports 25.0. Math.Max keeps an empty stream from
								// dividing by zero.
								var current = 100.0 * completed / Math.Max(1, total);
								return validationProgress!(current, ct);
							}))
						{
							var hash = await hashAlgorithm.ComputeStreamHashAsync(tmpStream, cancellationToken).ConfigureAwait(false);
							var checksumCalculated = BytesToHexString(hash);

							if (!String.Equals(fileChecksum.Checksum, checksumCalculated, StringComparison.InvariantCultureIgnoreCase))
							{
								throw StorageObjectChecksumException.LocalFileChecksumNotMatch(checksumCalculated, fileChecksum.Checksum);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				if (!e.IsCancellationException(cancellationToken) && e is not StorageException)
				{
					cancellationToken.ThrowIfCancellationRequested();
					throw new StorageUnexpectedException(e);
				}
				else
				{
					throw;
				}
			}
		}

		return result;
	}
}
