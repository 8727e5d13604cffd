/*
 * Builds the HTTP request messages this Backblaze B2 handler sends: whole-file uploads, large-file
 * part uploads, ranged downloads and part-upload URL lookups. It also builds the progress closures
 * that go with them. Upload factories return delegates instead of finished messages, so every call
 * gets fresh authorization, a fresh upload URL and a new stream reader. Each upload delegate
 * counts the bytes it has passed to the progress callback. When it is called again, it first
 * reports that count as a negative number so overall progress rolls back before the data is
 * resent. Parts are uploaded concurrently from one source stream guarded by a semaphore, and a
 * faulted part cancels the shared token source.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;

using Tortevik.Rest;
using Tortevik.SqlBak3.Common;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;
using Tortevik.Utils;


namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;


/// <summary>
/// File API.
/// Uses B2 Native API.
/// </summary>
/// <see href="https://www.backblaze.com/apidocs/introduction-to-the-b2-native-api" />
/// <seealso cref="BackblazeB2ObjectsHandler"/>
public sealed partial class BackblazeB2ObjectsHandler : HttpBasedStorageObjectsHandler
{
    /// <summary>
    /// Builds a b2_get_upload_part_url request on the API URL from the current authorization data;
    /// the local factory captures cancellationToken.
    /// </summary>
    private Task<HttpRequestMessage> CreateGetUploadPartUrlRequestMessageAsync (string fileId, CancellationToken cancellationToken)
    {
        Task<HttpRequestMessage> RequestMessageFactory (string fileId)
        {
            return InlineCreateFileRequestMessageAsync();

            async Task<HttpRequestMessage> InlineCreateFileRequestMessageAsync()
            {
                var authorizationData = await GetAuthorizationDataAsync (cancellationToken).ConfigureAwait (false);
                var uri               = BuildUri (authorizationData.ApiUrl, [ApiVersionUrl, "b2_get_upload_part_url"]).AbsoluteUri;

                var rr = new B2GetUploadPartUrlRequest (uri, authorizationData.AuthorizationToken, fileId);

                return rr.CreateRequestMessage();
            }
        }

        return RequestMessageFactory (fileId);
    }

    /// <summary>
    /// transferred and attemptNumber live in the closure and are shared by every call to the
    /// returned delegate. They carry state from one attempt to the next.
    /// </summary>
    private Func<Task<HttpRequestMessage>> CreateUploadFileRequestRequestMessageFactory (string? sha1, string absolutePath, BackblazeB2FileUploadInfo fileUploadInfo, Stream sourceStream, long total, Func<long, CancellationToken, Task> uploadProgress, CancellationToken cancellationToken)
    {
        var transferred   = 0L;
        var attemptNumber = 1;

        return CreateUploadFileRequestRequestMessageAsync;

        async Task<HttpRequestMessage> CreateUploadFileRequestRequestMessageAsync()
        {
            // On later calls, earlier progress is undone. If 40000 bytes were reported before a
            // failure, -40000 is reported. Because it goes through InlineUploadProgressHandler,
            // transferred drops back to 0.
            if (attemptNumber > 1)
            {
                if (transferred > 0)
                {
                    await InlineUploadProgressHandler (-transferred, cancellationToken).ConfigureAwait (false);
                }
            }

            attemptNumber++;

            // Each attempt asks for an upload URL again instead of reusing the previous one.
            var data = await GetUploadUrlAsync (cancellationToken).ConfigureAwait (false);

            // The SHA-1 is computed only when the caller supplied none. Assigning it to the
            // captured sha1 lets later attempts reuse the value.
            if (string.IsNullOrEmpty (sha1))
            {
                sha1 = await ComputeStreamSha1AsHexStringAsync (sourceStream, cancellationToken).ConfigureAwait (false);
            }

            // The path is percent-encoded, so "a b/c" is sent as "a%20b%2Fc".
            var rr = new B2UploadFileRequest (data.UploadUrl, data.AuthorizationToken, Uri.EscapeDataString (absolutePath), sha1)
            {
                CreatedAt  = fileUploadInfo.CreatedAt,
                ModifiedAt = fileUploadInfo.ModifiedAt
            };

            // The reader covers bytes 0 through total. No lock is passed because a whole-file
            // upload has a single reader.
            var streamReader  = new StreamRangeAsyncReader (sourceStream, null, 0L, total);
            HttpContent content;

            // If the content cannot be created, the reader is disposed here because nothing else
            // owns it yet.
            try
            {
                // Reads in 131072-byte chunks and reports each chunk through the counting handler,
                // not straight to uploadProgress.
                content = new UploadStreamContent (streamReader, 131072, InlineUploadProgressHandler);
            }
            catch
            {
                streamReader.Dispose();
                throw;
            }

            // Once the content wraps the reader, the content is disposed on failure. On success,
            // the returned message holds it.
            try
            {
                // A null or whitespace content type falls back to ContentTypeDefault.
                content.Headers.ContentType   = new MediaTypeHeaderValue (fileUploadInfo.ContentType.NotNullOrWhiteSpace (ContentTypeDefault));
                content.Headers.ContentLength = total;

                return rr.CreateRequestMessage (content);
            }
            catch
            {
                content.Dispose();
                throw;
            }
        }

        // Adds to the running total before forwarding, so a retry knows how much to roll back.
        Task InlineUploadProgressHandler (long t, CancellationToken ct)
        {
            transferred += t;

            return uploadProgress (t, ct);
        }
    }

    /// <summary>
    /// Builds the request on DownloadUrl, not ApiUrl, and passes the from/to byte range through to
    /// B2DownloadFileByIdRequest.
    /// </summary>
    private async Task<HttpRequestMessage> CreateDownloadFileRequestMessageAsync (string fileId, long from, long to, CancellationToken ct)
    {
        var authorizationData = await GetAuthorizationDataAsync (ct).ConfigureAwait (false);
        var uri               = BuildUri (authorizationData.DownloadUrl, [ApiVersionUrl, "b2_download_file_by_id"]).AbsoluteUri;

        var rr = new B2DownloadFileByIdRequest (uri, authorizationData.AuthorizationToken, fileId, from, to);

        return rr.CreateRequestMessage();
    }

    /// <summary>
    /// Turns byte increments into a cumulative percentage. With total 200 and increments of 30 and
    /// 20, it reports 15 and then 25. Math.Max keeps a total of 0 from dividing by zero.
    /// </summary>
    private static Func<long, CancellationToken, Task> CreatePreparationProgressHandler (long total, SimpleProgressDelegate preparationProgress)
    {
        var completed = 0L;

        return InlinePreparationProgressHandler;

        Task InlinePreparationProgressHandler (long t, CancellationToken ct)
        {
            completed += t;

            var percent = 100d * completed / Math.Max (1L, total);

            return preparationProgress (percent, ct);
        }
    }

    /// <summary>
    /// Returns an action per part index. All parts read the same stream under sourceStreamLock and
    /// use the token of the shared cts.
    /// </summary>
    private Func<int, CancellationToken, ValueTask> CreateUploadPartsAction (string fileId, Stream sourceStream, SemaphoreSlim sourceStreamLock, BackblazeB2FileUploadInfo fileUploadInfo, UploadPartData[] uploadParts, Func<long, CancellationToken, Task> uploadProgress, CancellationTokenSource cts)
    {
        return InlineUploadActionAsync;

        async ValueTask InlineUploadActionAsync (int p, CancellationToken ct)
        {
            // The part runs on cts.Token, not ct. The OnlyOnFaulted continuation cancels cts,
            // which stops the sibling parts after one part fails.
            var uploadPartTask = UploadFilePartAsync (partIndex: p, ct: cts.Token);

            // ReSharper disable once AccessToDisposedClosure
            uploadPartTask.ContinueWith ((Task t) => cts.Cancel(), TaskContinuationOptions.OnlyOnFaulted);

            await uploadPartTask.ConfigureAwait (false);
        }

        Task UploadFilePartAsync (int partIndex, CancellationToken ct)
        {
            // partIndex is zero-based. Only From, Size and Sha1 are copied out of the part.
            var part = uploadParts[partIndex];

            var from     = part.From;
            var partSize = part.Size;
            var partSha1 = part.Sha1;

            // If ct is already cancelled when Task.Run is called, the part is never started.
            return Task.Run (InlineAction, ct);

            async Task InlineAction()
            {
                // The part number sent to B2 is one-based, so index 0 becomes part 1.
                var partNumber       = partIndex + 1;
                var attemptNumber    = 1;
                var partTransferred  = 0L;

                try
                {
                    // The response data is not used; completing without an exception counts as
                    // success.
                    var responseData = await RequestAsync<B2UploadPartResponseData> (CreateUploadPartRequestMessageAsync, ct).ConfigureAwait (false);
                    _ = responseData;
                }
                catch (BackblazeB2Exception ex)
                {
                    // Unauthorized and cap_exceeded errors are turned into handler exceptions that
                    // name b2_upload_part. Any other B2 error is rethrown unchanged.
                    switch (ex.ErrorCodeLowCase)
                    {
                        case "unauthorized":
                            throw BackblazeB2ObjectsHandler.CreateUnauthorizedRequestException ("b2_upload_part", ex);
                        case "cap_exceeded":
                            throw BackblazeB2ObjectsHandler.CreateUsageCapExceededRequestException ("b2_upload_part", ex);
                        default:
                            throw;
                    }
                }

                // This counter covers only this part, so a retry rolls back this part's bytes and
                // leaves other parts' progress alone.
                Task InlineUploadLargePartProgressHandler (long cnt, CancellationToken ct)
                {
                    partTransferred += cnt;

                    return uploadProgress (cnt, ct);
                }

                Task<HttpRequestMessage> CreateUploadPartRequestMessageAsync()
                {
                    return InlineCreateUploadPartRequestMessageAsync();

                    async Task<HttpRequestMessage> InlineCreateUploadPartRequestMessageAsync()
                    {
                        // The postfix increment compares before adding, so the first call sees 1
                        // and skips the rollback.
                        if (attemptNumber++ > 1)
                        {
                            if (partTransferred > 0)
                            {
                                await InlineUploadLargePartProgressHandler (-partTransferred, ct).ConfigureAwait (false);
                            }
                        }

                        // Each attempt fetches a new part-upload URL and token.
                        var data = await DoGetUploadPartUrlRequestAsync (fileId, ct).ConfigureAwait (false);

                        var rr = new B2UploadPartRequest (data.UploadUrl, data.AuthorizationToken, partNumber, partSha1);

                        // Reads partSize bytes starting at from, taking the shared lock so
                        // concurrent parts don't interleave their access to the stream.
                        var reader = new StreamRangeAsyncReader (sourceStream, sourceStreamLock, from, partSize);
                        HttpContent content;
                        try
                        {
                            content = new UploadStreamContent (reader, 131072, InlineUploadLargePartProgressHandler);
                        }
                        catch
                        {
                            reader.Dispose();
                            throw;
                        }

                        try
                        {
                            content.Headers.ContentType   = new MediaTypeHeaderValue (fileUploadInfo.ContentType.NotNullOrWhiteSpace (ContentTypeDefault));
                            // The declared length is the part size, not the whole file size.
                            content.Headers.ContentLength = partSize;

                            return rr.CreateRequestMessage (content);
                        }
                        catch
                        {
                            content.Dispose();
                            throw;
                        }
                    }
                }
            }
        }
    }
}
