/*
 * Checks a local stream against the checksum stored for a Backblaze B2 file, and wraps three B2
 * operations: cancelling an unfinished large file, deleting a file version, and building an
 * upload-part request. The integrity check first resolves the remote file to a BackblazeB2File,
 * fetching its info when needed. It then hashes the local stream either in one piece or part by
 * part, and compares the result case-insensitively with the stored checksum. Failures other than
 * cancellation or a StorageException are wrapped in StorageUnexpectedException. The API wrappers
 * also turn an "unauthorized" B2 error code into a dedicated exception.
 */
#nullable enable
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.Utils;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;

public sealed partial class BackblazeB2ObjectsHandler : HttpBasedStorageObjectsHandler
{
    /// <summary>
    /// Resolves the remote file the same way as CheckFileIntegrityAsync, but hands it straight to
    /// CheckFileIntegrityInCacheCoreAsync, with no forcibly or settings gate and no progress
    /// reporting.
    /// </summary>
    public async Task<CheckFileIntegrityResult> CheckFileIntegrityInCacheAsync(Stream localStream,
        StorageFile remoteFile,
        CancellationToken cancellationToken)
    {
        // A file that is not already a BackblazeB2File is looked up by ObjectId; a null or non-B2
        // lookup result ends in a file-not-found exception.
        var remoteB2File = remoteFile as BackblazeB2File ??
                           await this.GetFileInfoAsync(remoteFile.ObjectId, cancellationToken)
                               .ConfigureAwait(false) as BackblazeB2File
                           ?? throw CreateFileNotFoundException(remoteFile.ObjectId);

        return await CheckFileIntegrityInCacheCoreAsync(localStream, remoteB2File, cancellationToken)
            .ConfigureAwait(false);
    }

    public override async Task<CheckFileIntegrityResult> CheckFileIntegrityAsync(Stream localStream,
        StorageFile remoteFile, bool forcibly,
        SimpleProgressDelegate validationProgress,
        CancellationToken cancellationToken)
    {
        // The result stays skipped when validation is neither forced nor enabled, or when the
        // remote file has no checksum.
        var checkResult = new CheckFileIntegrityResult { Skipped = true };

        if (forcibly || _storageSettings.ValidateFileChecksum)
        {
            var remoteB2File = remoteFile as BackblazeB2File ??
                               await this.GetFileInfoAsync(remoteFile.ObjectId, cancellationToken)
                                   .ConfigureAwait(false) as BackblazeB2File
                               ?? throw CreateFileNotFoundException(remoteFile.ObjectId);

            // Set before the checksum test, so even a skipped result carries the resolved remote
            // file.
            checkResult.StorageFile = remoteB2File;

            if (remoteB2File.Checksum is null)
            {
                Logger?.LogWarning("Checksum is either not specified or is of an unsupported type.");

                return checkResult;
            }

            var fileChecksum = remoteB2File.Checksum;

            // Skipped is cleared only here, once hashing is certain to start.
            checkResult.Skipped = false;

            var fileLength = localStream.Length;
            var completed = 0L;

            // Receives byte deltas from the range readers and keeps a running total across all
            // parts. Math.Max avoids dividing by zero for an empty stream. For example, fileLength
            // 200 and a delta of 50 report 25.0 percent.
            Task progressInvoke(long t, CancellationToken ct)
            {
                completed += t;
                var p = 100.0 * completed / Math.Max(1, fileLength);
                return validationProgress.Invoke(p, ct);
            }

            using var hashAlgorithm = fileChecksum.GetHashAlgorithm();
            Logger?.LogDebug("Checksum type {hashAlgorithm}.", hashAlgorithm);

            try
            {
                var length = remoteB2File.Length;
                // Rejects checksum metadata whose full parts overrun the remote length. For
                // example, PartCount 3, PartSize 100 and length 150 give 150 - 200 < 0. The
                // InvalidOperationException is not a StorageException, so the catch below wraps
                // it.
                if (length - ((fileChecksum.PartCount - 1) * fileChecksum.PartSize) < 0)
                {
                    throw new InvalidOperationException("Invalid checksum data.");
                }

                if (fileChecksum.PartCount > 1)
                {
                    var partHashes = Array.Empty<byte>();
                    var partFrom = 0L;
                    // Hashes the first PartCount - 1 parts, each exactly PartSize bytes, and
                    // appends their raw hash bytes in order.
                    for (var i = 0; i < fileChecksum.PartCount - 1; i++)
                    {
                        using var partStream = new StreamRangeAsyncReader(localStream, default,
                            partFrom, fileChecksum.PartSize, progressInvoke);
                        var partHash = await hashAlgorithm.ComputeStreamHashAsync(partStream, cancellationToken)
                            .ConfigureAwait(false);

                        partHashes = [.. partHashes, .. partHash];
                        partFrom += fileChecksum.PartSize;
                    }

                    {
                        // The last part takes the remainder of the remote length. For example,
                        // length 250, PartSize 100 and PartCount 3 give a final part from offset
                        // 200 of size 50.
                        using var partStream = new StreamRangeAsyncReader(localStream, default,
                            partFrom, length - partFrom, progressInvoke);
                        var partHash = await hashAlgorithm.ComputeStreamHashAsync(partStream, cancellationToken)
                            .ConfigureAwait(false);
                        partHashes = [.. partHashes, .. partHash];

                        // The expected multipart form is the hex hash of the concatenated part
                        // hashes, followed by "-PartSize-PartCount" in decimal.
                        var hashCode = BytesToHexString(hashAlgorithm.ComputeHash(partHashes));
                        var hashChecksum = $"{hashCode}-{fileChecksum.PartSize:d}-{fileChecksum.PartCount:d}";

                        if (!String.Equals(fileChecksum.Checksum, hashChecksum,
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw StorageObjectChecksumException.LocalFileChecksumNotMatch(hashChecksum,
                                fileChecksum.Checksum);
                        }
                    }
                }
                else
                {
                    {
                        // A single-part checksum hashes the whole local stream, measured by its
                        // own length rather than the remote length.
                        using var partStream = new StreamRangeAsyncReader(localStream, default,
                            0L, localStream.Length, progressInvoke);
                        var partHash = await hashAlgorithm.ComputeStreamHashAsync(partStream, cancellationToken)
                            .ConfigureAwait(false);

                        var hashChecksum = BytesToHexString(partHash);
                        if (!String.Equals(fileChecksum.Checksum, hashChecksum,
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw StorageObjectChecksumException.LocalFileChecksumNotMatch(hashChecksum,
                                fileChecksum.Checksum);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellation and storage exceptions, including a checksum mismatch, propagate
                // unchanged; anything else is wrapped.
                if (e.IsCancellationException(cancellationToken) || e is StorageException)
                {
                    throw;
                }

                throw new StorageUnexpectedException(e);
            }
        }

        return checkResult;
    }

    public async Task<B2CancelLargeFileResponseData> CancelLargeFileAsync(
        string fileId,
        CancellationToken cancellationToken)
    {
        try
        {
            // A factory is passed rather than a message, and each call of it builds a new request.
            var responseData = await RequestAsync<B2CancelLargeFileResponseData>(() =>
                Task.FromResult<HttpRequestMessage>(new B2CancelLargeFileRequest(fileId)),
                cancellationToken).ConfigureAwait(false);

            return responseData;
        }
        catch (Exception e)
        {
            // Only errors that are neither cancellation nor StorageException get translated; the
            // others are rethrown as they are.
            if (!e.IsCancellationException(cancellationToken) &&
                e is not StorageException)
            {
                var b2Exception = e as BackblazeB2Exception;
                // A B2 "unauthorized" error code becomes the unauthorized-request exception naming
                // the operation; other errors are wrapped as unexpected.
                if (b2Exception?.ErrorCodeLowCase == "unauthorized")
                {
                    throw CreateUnauthorizedRequestException("b2_cancel_large_file", e);
                }

                throw new StorageUnexpectedException(e);
            }

            throw;
        }
    }

    public async Task<B2DeleteFileVersionResponseData> DeleteFileVersionAsync(
        string fileName,
        string fileId,
        CancellationToken cancellationToken)
    {
        try
        {
            var responseData = await RequestAsync<B2DeleteFileVersionResponseData>(() =>
                Task.FromResult<HttpRequestMessage>(new B2DeleteFileVersionRequest(fileName, fileId)),
                cancellationToken).ConfigureAwait(false);

            return responseData;
        }
        catch (Exception e)
        {
            if (!e.IsCancellationException(cancellationToken) &&
                e is not StorageException)
            {
                var b2Exception = e as BackblazeB2Exception;
                if (b2Exception?.ErrorCodeLowCase == "unauthorized")
                {
                    throw CreateUnauthorizedRequestException(B2DeleteFileVersionRequest.Name, e);
                }

                throw new StorageUnexpectedException(e);
            }

            throw;
        }
    }

    private async Task<HttpRequestMessage> CreateUploadPartRequestMessageAsync(string fileId, int partNumber,
        string partSha1,
        Stream contentStream, SemaphoreSlim? contentStreamLock, long partFrom, long partSize, string? contentType,
        int attemptNumber, long partTransferred, Func<long, CancellationToken, Task> progressDelegate,
        CancellationToken cancellationToken)
    {
        // On a retry, the bytes already reported for this part are reported back as a negative
        // delta, so overall progress is not counted twice.
        if (attemptNumber > 1)
        {
            if (partTransferred > 0L)
            {
                await progressDelegate.Invoke(-partTransferred, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        // Every attempt fetches its own upload URL and authorization token for the file.
        var uploadPartRequestResponse = await DoGetUploadPartUrlRequestAsync(fileId, cancellationToken)
            .ConfigureAwait(false);
        var uploadPartRequest = new B2UploadPartRequest(uploadPartRequestResponse.UploadUrl,
            uploadPartRequestResponse.AuthorizationToken, partNumber, partSha1);

        // The reader gets no progress callback of its own, because UploadStreamContent reports
        // progress through progressDelegate; the optional lock is passed so the reader can guard
        // the shared stream.
        var partStream = new StreamRangeAsyncReader(contentStream, contentStreamLock, partFrom, partSize,
            null, null);

        HttpContent? content;
        try
        {
            content = new UploadStreamContent(partStream, 131072, progressDelegate);
        }
        catch
        {
            // Nothing owns the range reader yet if the content cannot be created, so it is
            // disposed here.
            partStream.Dispose();

            throw;
        }

        try
        {
            // Falls back to ContentTypeDefault for a null or blank type, and sets the length to
            // the declared part size.
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(
                contentType.NotNullOrWhiteSpace(ContentTypeDefault));
            content.Headers.ContentLength = partSize;

            var requestMessage = uploadPartRequest.CreateRequestMessage(content);

            return requestMessage;
        }
        catch
        {
            // If building the request fails, the content is disposed, because the caller never
            // receives it.
            content.Dispose();

            throw;
        }
    }
}
