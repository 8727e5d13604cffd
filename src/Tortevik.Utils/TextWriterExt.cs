namespace Tortevik.Utils;

/// <summary>
/// TextWriter extensions wrapper.
/// </summary>
public static class TextWriterExt
{
    /// <summary>
    /// Asynchronously writes string content to the <see cref="TextWriter"/> IO stream, terminated by
    /// <see cref="Environment.NewLine"/>.
    /// </summary>
    /// <param name="textWriter">Text writer on what is extended.</param>
    /// <param name="text">Text to be writen to IO stream.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    /// <returns>Asynchoronous operation result and promise to be completed at some time in the future.</returns>
    public static Task WriteLineAsync(this TextWriter textWriter, string? text, CancellationToken cancellationToken = default)
        => textWriter.WriteLineAsync(text.AsMemory(), cancellationToken);

    /// <summary>
    /// Asynchronously writes string content to the <see cref="TextWriter"/> IO stream, terminated by
    /// <see cref="Environment.NewLine"/>.
    /// </summary>
    /// <param name="textWriter">Text writer on what is extended.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    /// <returns>Asynchoronous operation result and promise to be completed at some time in the future.</returns>
    public static Task WriteLineAsync(this TextWriter textWriter, CancellationToken cancellationToken = default)
    {
        // Task.FromCanceled accepts only a token that is already cancelled. This branch returns
        // such a task without scheduling any work.
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled(cancellationToken);
        else
            return Task.Factory.StartNew(static state =>
            {
                // The writer comes in as the state argument, so the static lambda captures
                // nothing.
                var textWriter = (state as TextWriter)!;
                // The synchronous WriteLine runs on TaskScheduler.Current. The token is only
                // observed before the task starts, so a write already in progress is not
                // interrupted.
                textWriter.WriteLine();
            },
            textWriter, cancellationToken);
    }

    /// <summary>
    /// Asynchronously writes string content to the <see cref="TextWriter"/> IO stream.
    /// </summary>
    /// <param name="textWriter">Text writer on what is extended.</param>
    /// <param name="text">Text to be writen to IO stream.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    /// <returns>Asynchoronous operation result and promise to be completed at some time in the future.</returns>
    public static Task WriteAsync(this TextWriter textWriter, string? text, CancellationToken cancellationToken = default)
        => textWriter.WriteAsync(text.AsMemory(), cancellationToken);
}
