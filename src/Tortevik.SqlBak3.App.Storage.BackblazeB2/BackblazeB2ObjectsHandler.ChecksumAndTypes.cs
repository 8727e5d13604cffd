/*
 * Checks whether a local stream matches the checksum stored with a remote Backblaze B2 file, and
 * defines the private settings, metadata, file, checksum and upload types the handler uses. The
 * check runs only when forced or enabled in settings. It resolves the remote file's info, hashes
 * the local data either whole or part by part, then compares the result with the stored value
 * without regard to case. A null checksum leaves the result marked as skipped. Cancellation and
 * storage exceptions, including a checksum mismatch, pass through unchanged, and any other failure
 * is wrapped in StorageUnexpectedException.
 */
#nullable enable
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;

public sealed partial class BackblazeB2ObjectsHandler : HttpBasedStorageObjectsHandler
{
    /// <summary>
    /// Matches a name that is only dots (such as "." or ".."), leading or trailing whitespace,
    /// forward or back slashes, and control characters.
    /// </summary>
    private static readonly Regex InvalidCharsRegex = new("^\\.(?=\\.*$)|^\\s|\\s$|[\\/\\\\\\x00-\\x1F\\x7F]", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// Matches the multi-part form built in DoCheckFileChecksumAsync: 40 hex digits, then
    /// "-partSize-partCount", with those two numbers captured as ps and pc, e.g. "…-100-3".
    /// </summary>
    private static readonly Regex LargeFileSha1ValidValue = new("^([\\da-f]{40})-(?'ps'\\d+)-(?'pc'\\d+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// Accepts an optional "unverified:" prefix and captures the 40-digit hex hash in group h.
    /// </summary>
    private static readonly Regex Sha1ValidValue = new("^(?:unverified\\:)?(?'h'[\\da-f]{40})$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private static readonly Regex Md5ValidValue = new("^[\\da-f]{32}$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    protected override async Task<CheckFileIntegrityResult> DoCheckFileChecksumAsync(Stream localStream, StorageFile remoteFile, bool forcibly, SimpleProgressDelegate? validationProgress, CancellationToken cancellationToken)
    {
        // The result stays Skipped when validation is off or no checksum is known.
        CheckFileIntegrityResult result = new() { Skipped = true };

        if (forcibly || _storageSettings.ValidateFileChecksum)
        {
            // A BackblazeB2File is used as given; otherwise its info is fetched, and a missing
            // file or one of another type throws not-found.
            BackblazeB2File fileInfo = (remoteFile as BackblazeB2File) ?? await IStorageObjectsHandlerExtension.GetFileInfoAsync(this, remoteFile.ObjectId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false) as BackblazeB2File ?? throw CreateFileNotFoundException(remoteFile.ObjectId);

            result.StorageFile = fileInfo;
            BackblazeB2FileChecksum? checksum = fileInfo.Checksum;

            if (checksum == null)
            {
                Logger?.LogWarning("Checksum is either not specified or is of an unsupported type.");

                return result;
            }

            result.Skipped = false;

            long total = localStream.Length;
            // Progress is measured against the local stream length; a null callback is replaced by
            // EmptyProgressD.
            var validationProgressHandler = CreatePreparationProgressHandler(total, validationProgress ?? EmptyProgressD);

            using HashAlgorithm hashAlgorithm = checksum.GetHashAlgorithm();
            Logger?.LogDebug("Checksum type {hashAlgorithm}.", hashAlgorithm);

            try
            {
                // Every part but the last must fit inside the remote length, e.g. length 250 with
                // PartSize 100 and PartCount 3 leaves 50 for the last part, while length 150 gives
                // -50 and throws. The catch below wraps this in StorageUnexpectedException.
                if (fileInfo.Length - ((checksum.PartCount - 1) * checksum.PartSize) < 0)
                {
                    throw new InvalidOperationException("Invalid checksum data.");
                }

                string checksumCalculated;

                // For the 250/100/3 example the parts are bytes 0–99, 100–199 and 200–249; the
                // last part takes whatever the remote length leaves over.
                if (checksum.PartCount > 1)
                {
                    byte[] totalHash = [];
                    long partStartIndex = 0;

                    for (int partIndex = 0; partIndex < checksum.PartCount - 1; partIndex++)
                    {
                        using StreamRangeAsyncReader partStream = new(localStream, null, partStartIndex, checksum.PartSize, validationProgressHandler);
                        byte[] partHash = await hashAlgorithm.ComputeStreamHashAsync(partStream, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        // Part hashes are appended in part order, so the final hash-of-hashes
                        // depends on that order.
                        totalHash = totalHash.Concat(partHash).ToArray();
                        partStartIndex += checksum.PartSize;
                    }

                    using (StreamRangeAsyncReader lastPartStream = new(localStream, null, partStartIndex, fileInfo.Length - partStartIndex, validationProgressHandler))
                    {
                        byte[] lastPartHash = await hashAlgorithm.ComputeStreamHashAsync(lastPartStream, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        totalHash = totalHash.Concat(lastPartHash).ToArray();
                        // Hashes the concatenated part hashes with the same algorithm and appends
                        // size and count, giving the format LargeFileSha1ValidValue matches.
                        checksumCalculated = $"{BytesToHexString(hashAlgorithm.ComputeHash(totalHash))}-{checksum.PartSize:d}-{checksum.PartCount:d}";
                    }
                }
                else
                {
                    using StreamRangeAsyncReader tmpStream = new(localStream, null, 0, total, validationProgressHandler);
                    // A single-part checksum covers the whole local stream, from offset 0 to its
                    // length.
                    byte[] hash = await hashAlgorithm.ComputeStreamHashAsync(tmpStream, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    checksumCalculated = BytesToHexString(hash);
                }

                if (!string.Equals(checksum.Checksum, checksumCalculated, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw StorageObjectChecksumException.LocalFileChecksumNotMatch(checksumCalculated, checksum.Checksum);
                }
            }
            catch (Exception e)
            {
                // Mismatch exceptions from above are StorageExceptions, so they reach the caller
                // unwrapped.
                if (e.IsCancellationException(cancellationToken) || e is StorageException)
                {
                    throw;
                }

                throw new StorageUnexpectedException(e);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the object only if its type is among the requested flags; a null object or a type
    /// not requested yields null.
    /// </summary>
    private static StorageObject? TransformStorageObjectByObjectTypes(StorageObject? storageObject, StorageObjectTypeEnum objectTypes)
    {
        if (storageObject != null && objectTypes.HasFlag(storageObject.ObjectType))
        {
            return storageObject;
        }

        return null;
    }

    /// <summary>
    /// Snapshot of the supplied settings, copied once at construction.
    /// </summary>
    private class BackblazeB2Settings : BackblazeB2ObjectsHandler.IStorageSettings, IStorageSettingsBase
    {
        public string AccessKeyId { get; }

        public string AccessKey { get; }

        public string BucketName { get; }

        public string Path { get; }

        public bool ValidateFileChecksum { get; }

        public int UploadThreadsCount { get; }

        public int DownloadThreadsCount { get; }

        public BackblazeB2Settings(BackblazeB2ObjectsHandler.IStorageSettings storageSettings)
        {
            BucketName = storageSettings.BucketName;
            AccessKeyId = storageSettings.AccessKeyId;
            AccessKey = storageSettings.AccessKey;
            ValidateFileChecksum = storageSettings.ValidateFileChecksum;
            UploadThreadsCount = storageSettings.UploadThreadsCount;
            DownloadThreadsCount = storageSettings.DownloadThreadsCount;
            // Leading and trailing slashes are trimmed, e.g. "/backups/db/" becomes "backups/db".
            Path = storageSettings.Path.Trim('/').Replace('/', '/');
        }
    }

    private class BackblazeB2Metadata : IStorageMetadata
    {
        public long? TotalSize { get; init; }

        public long? FreeSize { get; init; }

        public long MaxFileSize => 10995116277760L;
    }

    private class BackblazeB2Directory : StorageDirectory
    {
        public BackblazeB2Directory(string relativePath)
            : base(relativePath)
        {
        }
    }

    /// <summary>
    /// Expected checksum for a remote file plus its part layout; a single-part file has PartCount
    /// 1, which makes the part-size term of the length check zero.
    /// </summary>
    private class BackblazeB2FileChecksum
    {
        private readonly Func<HashAlgorithm> _createHashAlgorithm;

        public string Checksum { get; }

        public long PartSize { get; }

        public int PartCount { get; }

        public BackblazeB2FileChecksum(string checksum, long partSize, int partCount, Func<HashAlgorithm> createHashAlgorithm)
        {
            Checksum = checksum;
            PartSize = partSize;
            PartCount = partCount;
            _createHashAlgorithm = createHashAlgorithm;
        }

        /// <summary>
        /// Each call creates a new algorithm instance; DoCheckFileChecksumAsync disposes it with a
        /// using declaration.
        /// </summary>
        public HashAlgorithm GetHashAlgorithm()
            => _createHashAlgorithm();
    }

    private class BackblazeB2File : StorageFile
    {
        /// <summary>
        /// When null, DoCheckFileChecksumAsync logs a warning and skips verification.
        /// </summary>
        public BackblazeB2FileChecksum? Checksum { get; init; }

        public BackblazeB2File(string relativePath, string fileId, long length)
            : base(relativePath, fileId, length)
        {
        }
    }

    /// <summary>
    /// A byte range of the source (From, Size) with an optional SHA-1 for that range.
    /// </summary>
    private class UploadPartData
    {
        public long From { get; init; }

        public long Size { get; init; }

        public string? Sha1 { get; init; }
    }

    private class BackblazeB2FileUploadInfo : FileUploadInfo
    {
        public string AbsoluteFilePath { get; }

        public string FileHash { get; }

        public UploadPartData[]? UploadParts { get; init; }

        public DateTime? CreatedAt { get; init; }

        public DateTime? ModifiedAt { get; init; }

        public string? ContentType { get; init; }

        /// <summary>
        /// The base file name is the last '/' segment of the absolute path, e.g. "dir/sub/a.bak"
        /// gives "a.bak".
        /// </summary>
        public BackblazeB2FileUploadInfo(Stream sourceStream, StorageDirectory? directory, string absoluteFilePath, string fileHash)
            : base(sourceStream, directory, absoluteFilePath.Split('/').Last())
        {
            AbsoluteFilePath = absoluteFilePath;
            FileHash = fileHash;
        }
    }
}
