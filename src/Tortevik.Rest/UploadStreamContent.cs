/*
 * Sends a stream as a request body in blocks of up to bufferSize bytes, awaiting progress with
 * each block's count after that block is written; the length is reported as unknown, and disposing
 * the content disposes the stream.
 */
namespace Tortevik.Rest;

/// <summary>
/// A request body read from a stream (which it disposes), telling <c>progress</c> the count of each block sent.
/// </summary>
public sealed class UploadStreamContent(Stream stream, int bufferSize, Func<long, CancellationToken, Task> progress) : HttpContent
{
	protected override Task SerializeToStreamAsync(Stream targetStream, System.Net.TransportContext? context) =>
		SerializeToStreamAsync(targetStream, context, CancellationToken.None);

	protected override async Task SerializeToStreamAsync(Stream targetStream, System.Net.TransportContext? context, CancellationToken cancellationToken)
	{
		var buffer = new byte[bufferSize];
		int count;

		// Reads from the stream's current position until a read returns 0, and never rewinds, so
		// the body can be sent only once.
		while ((count = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
		{
			await targetStream.WriteAsync(buffer.AsMemory(0, count), cancellationToken).ConfigureAwait(false);
			await progress(count, cancellationToken).ConfigureAwait(false);
		}
	}

	protected override bool TryComputeLength(out long length)
	{
		length = 0;
		return false;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			stream.Dispose();
		}

		base.Dispose(disposing);
	}
}
