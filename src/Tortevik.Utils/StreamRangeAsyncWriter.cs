namespace Tortevik.Utils;

/// <summary>
/// A write-only window on the bytes [from, from + length) of a target stream, which stays open. It holds the lock while it
/// writes, so that several windows can fill one stream, and tells <c>progress</c> the count of each block written.
/// </summary>
public sealed class StreamRangeAsyncWriter(Stream targetStream, SemaphoreSlim streamLock, long from, long length,
	Func<long, CancellationToken, Task>? progress) : Stream
{
	private long _position;

	public override bool CanRead => false;

	public override bool CanSeek => false;

	public override bool CanWrite => true;

	public override long Length => length;

	public override long Position
	{
		get => _position;
		set => throw new NotSupportedException();
	}

	public override void Write(byte[] buffer, int offset, int count) => WriteAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();

	public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
		WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

	public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
	{
		if (_position + buffer.Length > length)
		{
			throw new IOException("Writing past the end of the range.");
		}

		await streamLock.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			targetStream.Position = from + _position;
			await targetStream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
			_position += buffer.Length;
		}
		finally
		{
			streamLock.Release();
		}

		if (progress != null)
		{
			await progress(buffer.Length, cancellationToken).ConfigureAwait(false);
		}
	}

	public override void Flush()
	{
	}

	public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

	public override void SetLength(long value) => throw new NotSupportedException();
}
