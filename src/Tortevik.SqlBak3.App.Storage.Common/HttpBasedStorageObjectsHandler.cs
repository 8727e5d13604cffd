/*
 * Base for storage handlers that talk HTTP. Requests go through RestHelper with the retry count
 * from GetMaxRetries. DoDownloadFileAsync downloads a file as byte ranges fetched in parallel, and
 * each part writes into its own region of one shared target stream. A stalled read is timed out
 * and its part re-requests from where it stopped, while any part that fails cancels the rest.
 */
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.Rest;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Storage.Common;

public abstract class HttpBasedStorageObjectsHandler : AbstractStorageObjectsHandler
{
    /// <summary>
    /// Size of the read buffer each part allocates, 128 KiB, unless the caller passes
    /// transferBufferSize.
    /// </summary>
    protected const int TransferBufferSize = 1024 * 128;
    protected const int MaxFileCountForListRequest = 512;
    /// <summary>
    /// Default limit on how long one ReadAsync may wait before the response stream is closed and a
    /// timeout is raised.
    /// </summary>
    protected static readonly TimeSpan TransferBufferTimeout = TimeSpan.FromSeconds(100);

    private HttpClient _httpClient;


    protected abstract Task EnsureSuccessStatusCodeAsync(HttpResponseMessage responseMessage, CancellationToken cancellationToken);

    protected HttpBasedStorageObjectsHandler(ILogger logger, HttpClient httpClient) : base(logger)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// With no client, or after Dispose has cleared the field, this throws through
    /// CreateDefaultHttpClient rather than returning null.
    /// </summary>
    protected HttpClient HttpClient => _httpClient ?? CreateDefaultHttpClient();

    protected static HttpClient CreateDefaultHttpClient()
    {
        throw new DevException("The method is only available in DEBUG mode.");
    }

    protected virtual Task<HttpResponseMessage> RequestHeadersAsync(Func<Task<HttpRequestMessage>> requestMessageBuilder, CancellationToken cancellationToken) =>
        RestHelper.RequestHeadersAsync(HttpClient, requestMessageBuilder, GetMaxRetries(), RestHelper.GetDefaultDelay, Logger, cancellationToken);

    protected virtual Task<HttpResponseMessage> RequestHeadersAsync(Func<Task<HttpRequestMessage>> requestMessageBuilder, Func<int, HttpResponseMessage, TimeSpan?> getDelay, CancellationToken cancellationToken) =>
        RestHelper.RequestHeadersAsync(HttpClient, requestMessageBuilder, GetMaxRetries(), getDelay, Logger, cancellationToken);


    protected async Task DoDownloadFileAsync(
        Stream targetStream,
        long downloadFileSize,
        long downloadPartSize,
        Func<long, long, CancellationToken, Task<HttpRequestMessage>> rangeRequestBuilder,
        Func<Func<Task<HttpRequestMessage>>, CancellationToken, Task<HttpResponseMessage>> requestHeaders,
        int? transferBufferSize = null,
        TimeSpan? transferBufferTimeout = null,
        int maxRetries = 4,
        Func<long, CancellationToken, Task> downloadProgress = null,
        CancellationToken cancellationToken = default)
    {
        // One lock is shared by all parts so their writes to targetStream never overlap. The
        // linked source lets a failed part cancel the others without cancelling the caller's
        // token.
        using var targetStreamLock = new SemaphoreSlim(1, 1);
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        long restSize = downloadFileSize;
        long rangeFrom = 0;
        int downloadPartNumber = 0;
        var downloadTasks = new List<Task>();

        Task DownloadPartAsync(long from, long to, int partNumber, CancellationToken ct) => Task.Run(async () =>
        {
            int attemptNumber = 1;
            int readed = -1;

            byte[] buffer = new byte[transferBufferSize.GetValueOrDefault(TransferBufferSize)];
            var memory = buffer.AsMemory(0, buffer.Length);

            // Each pass opens one ranged request starting at the current from. A read of zero
            // bytes ends both this loop and the inner one.
            while (from <= to && readed != 0)
            {
                try
                {
                    using (var response = await requestHeaders(() => rangeRequestBuilder(from, to, ct), ct).ConfigureAwait(false))
                    {
                        await EnsureSuccessStatusCodeAsync(response, ct).ConfigureAwait(false);

                        using (Stream sourceStream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
                        using (Stream targetStreamRange = new StreamRangeAsyncWriter(targetStream, targetStreamLock, from, (to - from) + 1, downloadProgress))
                        {
                            while (from <= to && readed != 0)
                            {
                                bool isTimeout = default;
                                using var cts_TransferBufferTimeout = CancellationTokenSource.CreateLinkedTokenSource(ct);

                                // cancel transfer by timeout
                                _ = Task.Delay(transferBufferTimeout ?? TransferBufferTimeout, cts_TransferBufferTimeout.Token)
                                    .ContinueWith(t =>
                                    {
                                        // If the delay runs out first, closing the source stream
                                        // makes the pending ReadAsync fail, so the catch below
                                        // sees isTimeout and throws TimeoutException.
                                        isTimeout = true;
                                        try { cts_TransferBufferTimeout.Cancel(); } catch { }
                                        try { sourceStream.Close(); } catch { }
                                    }, TaskContinuationOptions.OnlyOnRanToCompletion);

                                try
                                {
                                    readed = await sourceStream.ReadAsync(memory, cts_TransferBufferTimeout.Token).ConfigureAwait(false);
                                    // Cancelling here stops the delay, so its continuation,
                                    // limited to OnlyOnRanToCompletion, never fires after a
                                    // finished read.
                                    cts_TransferBufferTimeout.Cancel();

                                    // Resetting here means maxRetries counts only consecutive
                                    // timeouts, not every timeout in the part.
                                    attemptNumber = 1;
                                }
                                catch when (isTimeout)
                                {
                                    throw new TimeoutException();
                                }

                                if (readed > 0)
                                {
                                    await targetStreamRange.WriteAsync(memory[0..readed], ct).ConfigureAwait(false);
                                    // Advancing from lets a retried request resume at the first
                                    // byte not yet written.
                                    from += readed;
                                }
                            }
                        }
                    }
                }
                catch (TimeoutException) when (attemptNumber < maxRetries)
                {
                    // With maxRetries 4, timeouts at attempts 1, 2 and 3 are retried after
                    // GetDelayByAttemptNumber(2), (3) and (4), while a fourth timeout escapes and
                    // faults the part. Other exceptions are not retried here.
                    readed = -1;
                    await Task.Delay(GetDelayByAttemptNumber(++attemptNumber), ct).ConfigureAwait(false);
                }
            }
        }, ct);

        while (restSize > 0)
        {
            // The remainder goes to the first part: size 25 with parts of 10 gives 15 (bytes
            // 0..14), then 10 (15..24). Later rest sizes are exact multiples, so the modulo is
            // zero. downloadPartSize must be above zero.
            long partSize = restSize < downloadPartSize ? restSize : downloadPartSize + restSize % downloadPartSize;
            long rangeTo = rangeFrom + partSize - 1;

            var downloadPartTask = DownloadPartAsync(rangeFrom, rangeTo, downloadPartNumber, cts.Token);

            // A faulted part cancels the linked token, which stops the other parts' reads and
            // delays and any Task.Run not yet started.
            downloadPartTask.ContinueWith(е => cts.Cancel(), TaskContinuationOptions.OnlyOnFaulted);

            downloadTasks.Add(downloadPartTask);

            restSize -= partSize;
            rangeFrom += partSize;
            downloadPartNumber++;
        }
        // With downloadFileSize zero no part starts and this completes at once; otherwise it
        // rethrows a part's failure.
        await Task.WhenAll(downloadTasks).ConfigureAwait(false);
    }

    public override void Dispose()
    {
        // The field is cleared before disposing, so a second Dispose finds null and disposes
        // nothing. The handler owns the client passed to its constructor.
        Interlocked.Exchange(ref _httpClient, null)?.Dispose();
        base.Dispose();
        GC.SuppressFinalize(this);
    }
}
