// Stand-in for the Rebex FTP and SFTP clients (paid, not served here): what the two clients share. The work itself is
// done by FluentFTP (Ftp.cs) and SSH.NET (Sftp.cs); their errors become FtpException/SftpException with the status numbers
// and protocol codes the program tests.
using Rebex.IO;

namespace Rebex.Net;

public interface IFtp : IDisposable
{
	event EventHandler<ListItemReceivedEventArgs> ListItemReceived;

	event EventHandler<TransferProgressChangedEventArgs> TransferProgressChanged;

	/// <summary>Aborts the operation in progress.</summary>
	void Abort();

	/// <summary>Throws when the client is not connected.</summary>
	void CheckConnectionState();

	Task<string> GetCurrentDirectoryAsync();

	Task<string> GetCurrentDirectoryAsync(CancellationToken cancellationToken);

	Task ChangeDirectoryAsync(string path);

	Task<FileSystemItemCollection> GetItemsAsync(FileSet fileSet);

	Task CreateDirectoryAsync(string path);

	void DeleteFile(string path);

	/// <summary>Writes the remote file from <paramref name="remoteOffset"/> on to the stream at its position; returns the bytes written.</summary>
	Task<long> GetFileAsync(string remotePath, Stream outputStream, long remoteOffset);

	/// <summary>Sends the stream from its position to the end (<paramref name="length"/> -1) into the remote file from <paramref name="remoteOffset"/> on.</summary>
	Task<long> PutFileAsync(Stream sourceStream, string remotePath, long remoteOffset, long length);
}

public class TransferProgressChangedEventArgs(long bytesSinceLastEvent) : EventArgs
{
	public long BytesSinceLastEvent => bytesSinceLastEvent;
}

/// <summary>The numbers the program tests: 0, 3, 6 and 12 are worth a new connection, 14 is a checksum the server lacks.</summary>
public enum FtpExceptionStatus
{
	ConnectFailure = 0,
	ConnectionClosed = 6,
	ProtocolError = 7,
	Timeout = 12,
	UnclassifiableError = 13,
	UnsupportedFeature = 14,
}

/// <summary>The numbers the program tests: 0, 3, 5 and 9 are worth a new connection, 4 with code "8" is an operation the server lacks.</summary>
public enum SftpExceptionStatus
{
	ConnectFailure = 0,
	ConnectionClosed = 3,
	ProtocolError = 4,
	Timeout = 9,
	UnclassifiableError = 10,
}

public class FtpException(string message, FtpExceptionStatus status, string protocolCode = null, Exception innerException = null)
	: Exception(message, innerException)
{
	public FtpExceptionStatus Status => status;

	/// <summary>The server's reply code, e.g. "550".</summary>
	public string ProtocolCode => protocolCode;

	public TransferProblemType ProblemType => TransferProblemType.None;
}

public class SftpException(string message, SftpExceptionStatus status, string protocolCode = null, Exception innerException = null)
	: Exception(message, innerException)
{
	public SftpExceptionStatus Status => status;

	/// <summary>The SFTP status code, e.g. "2" (no such file).</summary>
	public string ProtocolCode => protocolCode;

	public TransferProblemType ProblemType => TransferProblemType.None;
}

/// <summary>The operations both clients share: each runs under a token that <see cref="Abort"/> cancels, and its errors are translated.</summary>
public abstract class TransferClient : IFtp
{
	private CancellationTokenSource _abort = new();

	public event EventHandler<ListItemReceivedEventArgs> ListItemReceived;

	public event EventHandler<TransferProgressChangedEventArgs> TransferProgressChanged;

	public void Abort() => _abort.Cancel();

	public abstract void CheckConnectionState();

	public Task<string> GetCurrentDirectoryAsync() => GetCurrentDirectoryAsync(CancellationToken.None);

	public Task<string> GetCurrentDirectoryAsync(CancellationToken cancellationToken) => Run(token => DoGetCurrentDirectoryAsync(token), cancellationToken);

	public Task ChangeDirectoryAsync(string path) => Run(async token => { await DoChangeDirectoryAsync(path, token); return path; });

	public Task CreateDirectoryAsync(string path) => Run(async token => { await DoCreateDirectoryAsync(path, token); return path; });

	public void DeleteFile(string path) => Run(async token => { await DoDeleteFileAsync(path, token); return path; }).GetAwaiter().GetResult();

	public Task<FileSystemItemCollection> GetItemsAsync(FileSet fileSet) => Run(async token =>
	{
		var items = new FileSystemItemCollection();
		foreach (var item in (await ListAsync(fileSet.BasePath, token)).Where(item => fileSet.IsMatch(item.Name)))
		{
			items.Add(item);
			var eventArgs = new ListItemReceivedEventArgs(item);
			ListItemReceived?.Invoke(this, eventArgs);
			if (eventArgs.Aborted || token.IsCancellationRequested)
			{
				break;
			}
		}

		return items;
	});

	public Task<long> GetFileAsync(string remotePath, Stream outputStream, long remoteOffset) => Run(async token =>
	{
		var stream = new ProgressStream(outputStream, this);
		await DoGetFileAsync(remotePath, stream, remoteOffset, token);
		return stream.Transferred;
	});

	public Task<long> PutFileAsync(Stream sourceStream, string remotePath, long remoteOffset, long length) => Run(async token =>
	{
		if (length != -1)
		{
			throw new NotSupportedException("The stand-in sends streams to their end only.");
		}

		var stream = new ProgressStream(sourceStream, this);
		await DoPutFileAsync(stream, remotePath, remoteOffset, token);
		return stream.Transferred;
	});

	public abstract void Dispose();

	/// <summary>Turns an error of the library into this client's exception.</summary>
	protected abstract Exception Translate(Exception exception);

	protected abstract Task<string> DoGetCurrentDirectoryAsync(CancellationToken token);

	protected abstract Task DoChangeDirectoryAsync(string path, CancellationToken token);

	protected abstract Task DoCreateDirectoryAsync(string path, CancellationToken token);

	protected abstract Task DoDeleteFileAsync(string path, CancellationToken token);

	/// <summary>The items of a folder, the current one when <paramref name="path"/> is empty.</summary>
	protected abstract Task<IEnumerable<FileSystemItem>> ListAsync(string path, CancellationToken token);

	protected abstract Task DoGetFileAsync(string remotePath, Stream outputStream, long remoteOffset, CancellationToken token);

	protected abstract Task DoPutFileAsync(Stream sourceStream, string remotePath, long remoteOffset, CancellationToken token);

	protected static string Combine(string directory, string name) => directory.TrimEnd('/') + "/" + name;

	protected async Task<T> Run<T>(Func<CancellationToken, Task<T>> operation, CancellationToken cancellationToken = default)
	{
		if (_abort.IsCancellationRequested)
		{
			_abort = new CancellationTokenSource();
		}

		using var linked = CancellationTokenSource.CreateLinkedTokenSource(_abort.Token, cancellationToken);
		try
		{
			return await operation(linked.Token).ConfigureAwait(false);
		}
		catch (Exception exception) when (exception is not OperationCanceledException)
		{
			throw Translate(exception);
		}
	}

	/// <summary>Reports every byte read or written as <see cref="TransferProgressChanged"/>, at once.</summary>
	private sealed class ProgressStream(Stream stream, TransferClient client) : Stream
	{
		public long Transferred { get; private set; }

		public override bool CanRead => stream.CanRead;

		public override bool CanSeek => stream.CanSeek;

		public override bool CanWrite => stream.CanWrite;

		public override long Length => stream.Length;

		public override long Position { get => stream.Position; set => stream.Position = value; }

		public override void Flush() => stream.Flush();

		public override long Seek(long offset, SeekOrigin origin) => stream.Seek(offset, origin);

		public override void SetLength(long value) => stream.SetLength(value);

		public override int Read(byte[] buffer, int offset, int count) => Report(stream.Read(buffer, offset, count));

		public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
			=> Report(await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false));

		public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
			=> ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
			Report(count);
		}

		public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
		{
			await stream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
			Report(buffer.Length);
		}

		public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
			=> WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

		private int Report(int count)
		{
			if (count > 0)
			{
				Transferred += count;
				client.TransferProgressChanged?.Invoke(client, new TransferProgressChangedEventArgs(count));
			}

			return count;
		}
	}
}
