/*
 * Implements the object operations of a Backblaze B2 storage handler: looking objects up, creating
 * directories, deleting every version of a file, ranged download, preparing uploads by hashing,
 * and single or multipart upload. Upload mode is decided during preparation. A stream shorter than
 * the account's upload part size gets one whole-file SHA-1 and no parts. A longer stream is split
 * into hashed parts, and a non-null UploadParts later sends the upload down the large-file path. A
 * directory is created by uploading a zero-length marker file inside it through the single-request
 * upload path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Rest;
using Tortevik.Utils;


namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;

public sealed partial class BackblazeB2ObjectsHandler : HttpBasedStorageObjectsHandler
{
    /// <summary>
    /// Resolves an object id to the matching objects, or to an empty sequence when nothing matches.
    /// With a native id, only files are looked up. Without one, the root is made up locally and any
    /// other path is found by listing its parent and filtering on the exact relative path.
    /// </summary>
    protected override async Task<IEnumerable<StorageObject>> DoGetObjectInfoAsync(StorageObjectId objectId, StorageObjectTypeEnum expectedObjectType, CancellationToken cancellationToken)
    {
        var absolutePath = ToStorageAbsolutePath(objectId.RelativePath);

        IEnumerable<StorageObject> result;

        // Search by object Native Id
        if (!string.IsNullOrEmpty(objectId.NativeId))
        {
            // Search file by native Id
            if (expectedObjectType.HasFlag(StorageObjectTypeEnum.File))
            {
                StorageFile? storageFile;
                B2GetFileInfoResponseData? response;

                try
                {
                    // A not-found exception from the file-info request is turned into an empty
                    // result instead of being passed to the caller.
                    response = await DoGetFileInfoRequestAsync(objectId.NativeId, cancellationToken).ConfigureAwait(false);
                    storageFile = ToStorageObject(response) as StorageFile;
                }
                catch (StorageFileNotFoundException)
                {
                    storageFile = null;
                    response = null;
                }

                // Check bucket
                if (storageFile != null && response!.FileName == absolutePath && response.BucketId == await GetBucketIdAsync(cancellationToken).ConfigureAwait(false))
                {
                    // Reached only when the id resolved to a file whose stored name equals the
                    // requested absolute path and whose bucket id equals this handler's bucket. A
                    // file found by id under another path or bucket yields an empty result.
                    result = [storageFile];
                }
                else
                {
                    result = [];
                }
            }
            else
            {
                // A native id is resolved only as a file, so a directory-only query that carries a
                // native id returns nothing.
                result = [];
            }
        }
        else
        {
            // Special case for root directory
            if (objectId == StorageObjectId.RootDirectory)
            {
                if (expectedObjectType.HasFlag(StorageObjectTypeEnum.Directory))
                {
                    // The root directory is returned without any request to the service.
                    result = [new StorageDirectory(StorageObjectId.RootDirectory)];
                }
                else
                {
                    result = [];
                }
            }
            else
            {
                // Search objet with name
                var objectName = absolutePath.Split('/').LastOrDefault() ?? string.Empty;
                // For absolute path "a/b/c" the name is "c" and the parent is "a/b". For a single
                // segment "c" the parent becomes an empty string.
                var parentAbsolutePath = string.Join('/', absolutePath.Split('/').SkipLast(1));
                // When either kind is accepted, up to two entries with this path are kept, so a
                // file and a directory listed at the same path can both be returned. For a single
                // kind, the first match is enough.
                var limit = expectedObjectType == StorageObjectTypeEnum.Any ? 2 : 1;

                // Only entries whose relative path equals the requested one exactly are kept from
                // the parent listing.
                result = await EnumerateObjectsAsync(parentAbsolutePath, objectName, expectedObjectType)
                         .Where(p => p.ObjectId.RelativePath == objectId.RelativePath)
                         .Take(limit)
                         .ToArrayAsync(cancellationToken)
                         .ConfigureAwait(false);
            }
        }

        return result;
    }


    #region CreateDirectoryAsync

    /// <summary>
    /// Returns an existing directory when the listing finds one at the exact path. Otherwise it
    /// uploads a zero-length text file named EmptyFileName inside the new path and returns a
    /// directory object built locally, without listing again.
    /// </summary>
    protected override async Task<StorageDirectory> DoCreateDirectoryAsync(StorageObjectId directoryId, string directoryName, CancellationToken cancellationToken)
    {
        var relativePath = StorageObjectId.BuildNormalizedRelativePath(directoryId.RelativePath, directoryName);

        var result = await EnumerateObjectsAsync(directoryId, directoryName, StorageObjectTypeEnum.Directory)
                           .Where(p => p.ObjectId.RelativePath == relativePath)
                           .OfType<StorageDirectory>()
                           .FirstOrDefaultAsync(cancellationToken)
                           .ConfigureAwait(false);


        if (result == null)
        {
            // Create folder by create fake .bzEmpty file

            result = new BackblazeB2Directory(relativePath);

            var fileRelativePath = StorageObjectId.BuildNormalizedRelativePath(relativePath, EmptyFileName);
            var absolutePath = ToStorageAbsolutePath(fileRelativePath);

            // The marker's upload info refers to the parent directory, while its absolute path
            // points inside the new directory.
            var directory = new BackblazeB2Directory(directoryId.RelativePath);

            // The stream is empty and UploadParts stays null, so SimpleUploadFileAsync sends one
            // request without going through preparation.
            using var ms = new MemoryStream();
            var fileUploadInfo = new BackblazeB2FileUploadInfo(ms, directory, absolutePath, string.Empty) { ContentType = "text/plain", };

            await SimpleUploadFileAsync(fileUploadInfo, EmptyProgressL, cancellationToken).ConfigureAwait(false);
        }

        return result;
    }
    #endregion


    #region DeleteFileAsync
    /// <summary>
    /// Collects every version stored under the exact absolute path, then deletes them oldest first.
    /// If no version is found, it throws a not-found exception.
    /// </summary>
    protected override async Task DoDeleteFileAsync(StorageObjectId fileId, CancellationToken cancellationToken)
    {
        var absolutePath = ToStorageAbsolutePath(fileId.RelativePath);

        var fileVersions = new List<B2FileData>();

        string? startFileName = null;
        string? startFileId = null;

        bool isBreak;
        do
        {
            // Paging: the next name and id from each response start the following page. The loop
            // ends when the next id is empty or a page has no files.
            var response = await ListFileVersionsAsync(absolutePath, startFileName, startFileId, cancellationToken).ConfigureAwait(false);

            if (response.Files.Any())
            {
                startFileName = response.NextFileName;
                startFileId = response.NextFileId;
                isBreak = string.IsNullOrEmpty(startFileId);

                // A page can contain entries with other names, so only entries with exactly this
                // path and IsFile set are collected.
                var foundedVersions = response.Files.Where(file => file.FileName == absolutePath).Where(p => p.IsFile).ToArray();
                fileVersions.AddRange(foundedVersions);
            }
            else
            {
                isBreak = true;
            }
        }
        while (!isBreak);


        if (fileVersions.Any())
        {
            // Hide all file versions
            foreach (var fileVersion in fileVersions.OrderBy(p => p.UploadTimestamp))
            {
                // A version without an id cannot be addressed, so the whole delete aborts here.
                // Versions already deleted earlier in the loop stay deleted.
                if (fileVersion.FileId == null)
                {
                    throw new StorageUnexpectedException(string.Format(BackblazeB2Strings.ERROR_EmptyFileId1, fileVersion.FileName), null);
                }

                try
                {
                    // A version that no longer exists is logged at debug level and skipped, so the
                    // remaining versions are still deleted.
                    await DoDeleteFileVersionRequestAsync(fileVersion.FileName, fileVersion.FileId, cancellationToken).ConfigureAwait(false);
                }
                catch (StorageFileNotFoundException)
                {
                    Logger?.LogDebug("File \"{fileName}\" (version: \"{fileVersion}\") not found.", fileVersion.FileName, fileVersion.FileId);
                }
            }
        }
        else
        {
            throw CreateFileNotFoundException(absolutePath);
        }
    }
    #endregion



    #region DownloadFileAsync

    protected override async Task<StorageFile> DoDownloadFileAsync(Stream targetStream, StorageFile file, Func<long, CancellationToken, Task>? downloadProgress, CancellationToken cancellationToken)
    {
        // Splits the file evenly across download threads, but no part is smaller than
        // MinDownloadPartSize, and a thread count below 1 counts as 1. Example: 1,000,000,000
        // bytes and 4 threads give 250,000,000-byte parts, provided that is above the minimum.
        var downloadPartSize = Math.Max(MinDownloadPartSize, (long)Math.Ceiling(file.Length / (double)Math.Max(1, _storageSettings.DownloadThreadsCount)));

        // Each range request addresses the file by its native id, so the StorageFile passed in
        // must carry one.
        await DoDownloadFileAsync(targetStream, file.Length, downloadPartSize, (from, to, ct) => CreateDownloadFileRequestMessageAsync(file.ObjectId.NativeId!, from, to, ct),
            RequestHeadersAsync, TransferBufferSize, TransferBufferTimeout, GetMaxRetries(), downloadProgress, cancellationToken).ConfigureAwait(false);

        return file;
    }

    #endregion


    #region PrepareFileForUpload

    /// <summary>
    /// Prepares the file for upload.
    /// </summary>
    private async Task<BackblazeB2FileUploadInfo> DoPrepareFileForUploadInternalAsync(Stream sourceStream, StorageObjectId directoryId, string fileName, SimpleProgressDelegate preparationProgress, CancellationToken cancellationToken)
    {
        // Resolves the directory id to a directory first, then runs the directory-based overload.
        var directory = await this.GetDirectoryInfoAsync(directoryId, cancellationToken).ConfigureAwait(false);
        var result = await DoPrepareFileForUploadInternalAsync(sourceStream, directory, fileName, preparationProgress, cancellationToken).ConfigureAwait(false);
        return result;
    }


    /// <summary>
    /// Prepares the file for upload.
    /// </summary>
    private async Task<BackblazeB2FileUploadInfo> DoPrepareFileForUploadInternalAsync(Stream sourceStream, StorageDirectory directory, string fileName, SimpleProgressDelegate preparationProgress, CancellationToken cancellationToken)
    {
        string absolutePath;
        try
        {
            var fileRelativePath = StorageObjectId.BuildNormalizedRelativePath(directory.ObjectId.RelativePath, fileName);
            // Only StorageException passes through unchanged; any other failure while building the
            // path is wrapped in StorageUnexpectedException.
            absolutePath = ToStorageAbsolutePath(fileRelativePath, false);
        }
        catch (Exception e)
        {
            if (e is StorageException)
            {
                throw;
            }
            else
            {
                throw new StorageUnexpectedException(e);
            }
        }

        // The authorization data supplies the part size that picks the upload mode and the minimum
        // size a part may have.
        var authorizationInfo = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

        // Try get file times
        DateTime? createdAt = null;
        DateTime? modifiedAt = null;
        // Timestamps are read only for FileStream sources. A failure to read them is logged, and
        // the upload goes on without them.
        if (sourceStream is FileStream fileStream)
        {
            try
            {
                var fileInfo = new FileInfo(fileStream.Name);
                createdAt = fileInfo.CreationTimeUtc;
                modifiedAt = fileInfo.LastWriteTimeUtc;
            }
            catch (Exception e)
            {
                Logger?.LogWarning(e, "Failed to get file times.");
                createdAt = null;
                modifiedAt = null;
            }
        }

        using var sha1 = SHA1.Create();

        BackblazeB2FileUploadInfo result;
        UploadPartData[]? uploadParts;
        string fileHash;

        // Hashing reads the range from offset 0 to Length whatever the current position is. The
        // original position is restored in finally, so the later upload starts from the same
        // position.
        var position = sourceStream.Position;
        var total = sourceStream.Length;
        var reportPreparationProgressAsync = CreatePreparationProgressHandler(total, preparationProgress);

        try
        {
            // Simple upload
            if (sourceStream.Length < authorizationInfo.UploadPartSize)
            {
                // Below the part size, the file is hashed as a whole and no parts are produced.
                uploadParts = null;

                using var tmpStream = new StreamRangeAsyncReader(sourceStream, null, 0, total, reportPreparationProgressAsync);

                var fileHashData = await sha1.ComputeStreamHashAsync(tmpStream, cancellationToken).ConfigureAwait(false);
                fileHash = BytesToHexString(fileHashData);
            }

            // Large file
            else
            {
                // Uses at least one part per upload thread and at most 9999 parts. Example:
                // 1,000,000,000 bytes, part size 100,000,000 and 4 threads give max(4, 10) = 10
                // parts. With 16 threads the result is 16 parts instead.
                var partsCount = Math.Min(9999, Math.Max(_storageSettings.UploadThreadsCount, (long)Math.Ceiling(total / (double)authorizationInfo.UploadPartSize)));
                // Parts are raised to at least the absolute minimum part size, so the count is
                // computed again from the final size. Example: 1,000,000,003 bytes over 16 parts
                // gives 62,500,000-byte parts and a count of 16, and the remainder of 3 adds a
                // 17th part.
                var uploadPartSize = (long)Math.Max(total / partsCount, authorizationInfo.AbsoluteMinimumPartSize);
                partsCount = total / uploadPartSize;
                if (total % uploadPartSize > 0)
                {
                    partsCount++;
                }

                uploadParts = new UploadPartData[partsCount];

                var totalHash = Array.Empty<byte>();
                for (var partIndex = 0; partIndex < partsCount; partIndex++)
                {
                    var from = uploadPartSize * partIndex;
                    // The last part takes whatever is left after the full-size parts, so the part
                    // sizes always add up to total.
                    var partSize = partIndex == partsCount - 1 ? total - from : uploadPartSize;

                    using var partStream = new StreamRangeAsyncReader(sourceStream, null, from, partSize, reportPreparationProgressAsync);
                    var partHash = await sha1.ComputeStreamHashAsync(partStream, cancellationToken).ConfigureAwait(false);

                    uploadParts[partIndex] = new UploadPartData
                    {
                        From = from,
                        Size = partSize,
                        Sha1 = BytesToHexString(partHash),
                    };

                    // Part hashes are appended in part order. The file hash is the SHA-1 of this
                    // concatenation.
                    totalHash = totalHash.Concat(partHash).ToArray();
                }

                var totalHashSha1Str = BytesToHexString(sha1.ComputeHash(totalHash));
                // The composite hash carries the part size and part count, for example
                // "<hex>-62500000-17".
                fileHash = $"{totalHashSha1Str}-{uploadPartSize:d}-{partsCount:d}";
            }
        }
        finally
        {
            sourceStream.Position = position;
        }

        result = new BackblazeB2FileUploadInfo(sourceStream, directory, absolutePath, fileHash)
        {
            UploadParts = uploadParts,
            CreatedAt = createdAt,
            ModifiedAt = modifiedAt,
        };

        return result;
    }

    protected override async Task<FileUploadInfo> DoPrepareFileForUploadAsync(Stream sourceStream, StorageDirectory directory, string fileName, SimpleProgressDelegate preparationProgress, CancellationToken cancellationToken)
    {
        var result = await DoPrepareFileForUploadInternalAsync(sourceStream, directory, fileName, preparationProgress, cancellationToken).ConfigureAwait(false);
        return result;
    }

    #endregion


    #region UploadFileAsync

    protected override async Task<StorageFile> DoUploadFileAsync(FileUploadInfo fileUploadInfo, Func<long, CancellationToken, Task>? uploadProgress, CancellationToken cancellationToken)
    {
        // Upload info not prepared by this handler is prepared again from its directory id,
        // without reporting preparation progress.
        var uploadInfo = fileUploadInfo as BackblazeB2FileUploadInfo ??
                         await DoPrepareFileForUploadInternalAsync(fileUploadInfo.SourceStream, fileUploadInfo.Directory.ObjectId, fileUploadInfo.FileName, EmptyProgressD, cancellationToken).ConfigureAwait(false);
        var result = uploadInfo.UploadParts == null
                         ? await SimpleUploadFileAsync(uploadInfo, uploadProgress, cancellationToken).ConfigureAwait(false)
                         : await MultipartUploadFileAsync(uploadInfo, uploadProgress, cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Uploads the stream in one request and returns the resulting file. Upload info that carries
    /// parts is passed on to the multipart path instead.
    /// </summary>
    private async Task<StorageFile> SimpleUploadFileAsync(BackblazeB2FileUploadInfo fileUploadInfo, Func<long, CancellationToken, Task>? uploadProgress, CancellationToken cancellationToken)
    {
        // Is large file? Transfer by multipart
        if (fileUploadInfo.UploadParts != null)
        {
            return await MultipartUploadFileAsync(fileUploadInfo, uploadProgress, cancellationToken).ConfigureAwait(false);
        }

        var absolutePath = fileUploadInfo.AbsoluteFilePath;

        StorageFile result;
        try
        {
            var sourceStream = fileUploadInfo.SourceStream;
            var total = sourceStream.Length;
            var sha1Str = fileUploadInfo.FileHash;

            var B2Request = CreateUploadFileRequestRequestMessageFactory(sha1Str, absolutePath, fileUploadInfo, sourceStream, total, uploadProgress ?? EmptyProgressL, cancellationToken);

            try
            {
                var uploadedFileData = await this.RequestAsync<B2UploadFileResponseData>(B2Request, cancellationToken).ConfigureAwait(false);
                result = ToStorageFile(uploadedFileData);
            }
            catch (BackblazeB2Exception e)
            {
                // The unauthorized and cap_exceeded error codes are mapped to dedicated
                // exceptions. Any other code rethrows the original exception, which the outer
                // handler then passes on or wraps.
                switch (e.ErrorCodeLowCase)
                {
                    case "unauthorized":
                    {
                        throw CreateUnauthorizedRequestException("b2_upload_file", e);
                    }

                    case "cap_exceeded":
                    {
                        throw CreateUsageCapExceededRequestException("b2_upload_file", e);
                    }

                    default:
                    {
                        break;
                    }
                }

                throw;
            }
        }
        catch (Exception e)
        {
            // Cancellation and storage exceptions keep their type; anything else is wrapped in
            // StorageUnexpectedException.
            if (e.IsCancellationException(cancellationToken) || e is StorageException)
            {
                throw;
            }
            else
            {
                throw new StorageUnexpectedException(e);
            }
        }

        return result;
    }

    private async Task<StorageFile> MultipartUploadFileAsync(BackblazeB2FileUploadInfo fileUploadInfo, Func<long, CancellationToken, Task>? uploadProgress, CancellationToken cancellationToken)
    {
        var sourceStream = fileUploadInfo.SourceStream;

        // The file info stores the composite file hash and, when known, the source creation and
        // modification times as Unix milliseconds.
        var fileInfo = new Dictionary<string, string> { [B2FileData.LargeFileSha1FileInfo] = fileUploadInfo.FileHash };
        if (fileUploadInfo.CreatedAt != null) fileInfo[B2FileData.SrcCreatedMillisFileInfo] = fileUploadInfo.CreatedAt.Value.ToUnixMilliseconds().ToString();
        if (fileUploadInfo.ModifiedAt != null) fileInfo[B2FileData.SrcLastModifiedMillisFileInfo] = fileUploadInfo.ModifiedAt.Value.ToUnixMilliseconds().ToString();

        // Once the large file is started, any failure cancels it on the service. A failure of that
        // cancel request is ignored, so the original exception still propagates.
        var fileId = (await StartLargeFileAsync(fileUploadInfo.AbsoluteFilePath, fileInfo, cancellationToken)
                     .ConfigureAwait(false)).FileId;

        try
        {
            var result = await DoUploadLargeFileRequestAsync(fileUploadInfo, fileId, uploadProgress, cancellationToken).ConfigureAwait(false);
            return result;
        }
        catch (Exception)
        {
            try
            {
                await DoCancelLargeFileRequestAsync(fileId, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // Ignored, without any action. Continue raising exception
            }

            throw;
        }
    }

    /// <summary>
    /// Uploads the parts of a started large file, several at a time, and finishes it.
    /// </summary>
    private async Task<StorageFile> DoUploadLargeFileRequestAsync(BackblazeB2FileUploadInfo fileUploadInfo, string fileId, Func<long, CancellationToken, Task>? uploadProgress, CancellationToken cancellationToken)
    {
        // Non-null here because only upload info with parts is routed to this method.
        var uploadParts = fileUploadInfo.UploadParts!;

        // All parts read from one shared source stream at different offsets, so the semaphore lets
        // only one reader use it at a time. The linked token source is also given to the part
        // action, which can stop the remaining parts without cancelling the caller's token.
        using var sourceStreamLock = new SemaphoreSlim(1, 1);
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        await Parallel.ForEachAsync(Enumerable.Range(0, uploadParts.Length),
            new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, _storageSettings.UploadThreadsCount), CancellationToken = cts.Token },
            CreateUploadPartsAction(fileId, fileUploadInfo.SourceStream, sourceStreamLock, fileUploadInfo, uploadParts, uploadProgress ?? EmptyProgressL, cts)).ConfigureAwait(false);

        // The part hashes are sent in part index order to finish the large file.
        var response = await DoFinishLargeFileRequestAsync(fileId, uploadParts.Select(p => p.Sha1!), cancellationToken).ConfigureAwait(false);

        return ToStorageFile(response);
    }

    #endregion


    #region CheckFileSizeAsync

    /// <summary>
    /// Works only on a BackblazeB2File. Any other StorageFile is fetched again by id, and a
    /// not-found exception is thrown if that lookup does not yield a BackblazeB2File.
    /// </summary>
    protected override async Task<CheckFileIntegrityResult> DoCheckFileSizeAsync(Stream localStream, StorageFile remoteFile, CancellationToken cancellationToken)
    {
        var fileInfo = remoteFile as BackblazeB2File ??
                       await this.GetFileInfoAsync(remoteFile.ObjectId, cancellationToken).ConfigureAwait(false) as BackblazeB2File ??
                       throw CreateFileNotFoundException(remoteFile.ObjectId);

        var result = await base.DoCheckFileSizeAsync(localStream, fileInfo, cancellationToken).ConfigureAwait(false);
        return result;
    }

    #endregion
}
