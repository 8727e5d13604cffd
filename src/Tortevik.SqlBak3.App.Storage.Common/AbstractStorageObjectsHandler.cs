/*
 * Serves as the shared base for storage backends. Each public member checks its input, sets up
 * progress reporting and then hands the work to a protected abstract Do* method that a subclass
 * supplies. Downloads and uploads wrap the caller's progress callback in a local function. That
 * function keeps a running byte total and logs callback failures instead of throwing them. An
 * upload can run in two steps: preparation builds a disposable FileUploadInfo, and the upload
 * consumes it; the stream overload runs both steps. The integrity check runs a size check and then
 * a checksum check, and each step sees any refreshed StorageFile returned by the step before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils.Hash;

namespace Tortevik.SqlBak3.App.Storage.Common
{
    /// <summary>
    /// Subclasses supply the name regexes, the settings and every Do* operation; the public
    /// wrappers here add validation and progress handling around them.
    /// </summary>
    public abstract class AbstractStorageObjectsHandler : IStorageObjectsHandler, IDisposable
    {
        /// <summary>
        /// DoEscapeObjectName uses this character in two ways: as a prefix for reserved names and
        /// as the replacement for each invalid-character match.
        /// </summary>
        public const char CharToReplaceInvalidChars = '_';

        /// <summary>
        /// This no-op callback is passed to Do* methods when the caller gave no progress delegate,
        /// so backends can invoke the callback without null checks.
        /// </summary>
        protected static readonly SimpleProgressDelegate EmptyProgressD = (p, ct) => Task.CompletedTask;

        /// <summary>
        /// A no-op callback with the same shape as the byte-count progress callbacks passed to
        /// DoDownloadFileAsync and DoUploadFileAsync.
        /// </summary>
        protected static readonly Func<long, CancellationToken, Task> EmptyProgressL = (p, ct) => Task.CompletedTask;

        protected AbstractStorageObjectsHandler(ILogger logger)
        {
            Logger = logger;
        }

        protected ILogger Logger { get; }

        public IStorageSettingsBase StorageSettings => GetStorageSettings();

        /// <summary>
        /// May return null; IsObjectNameValid and DoEscapeObjectName then treat no name as
        /// reserved.
        /// </summary>
        protected abstract Regex GetReservedObjectNamesRegex();

        /// <summary>
        /// Unlike the reserved-names regex, this result is used without a null check, so it must
        /// not be null.
        /// </summary>
        protected abstract Regex GetInvalidObjectNameCharsRegex();

        protected abstract IStorageSettingsBase GetStorageSettings();

        protected abstract string DoGetRootPath();

        protected abstract string DoGetObjectDisplayPath(StorageObjectId objectId);

        protected abstract Task<StorageLocationInfo> DoGetLocationInfoAsync(CancellationToken cancellationToken);

        protected abstract Task<IStorageMetadata> DoGetMetadataAsync(CancellationToken cancellationToken);

        protected abstract Task<IEnumerable<StorageObject>> DoGetObjectInfoAsync(StorageObjectId objectId, StorageObjectTypeEnum expectedObjectType, CancellationToken cancellationToken);

        protected abstract Task<StorageDirectory> DoCreateDirectoryAsync(StorageObjectId directoryId, string directoryName, CancellationToken cancellationToken);

        protected abstract Task DoDeleteFileAsync(StorageObjectId fileId, CancellationToken cancellationToken);

        protected abstract Task<StorageFile> DoDownloadFileAsync(Stream targetStream, StorageFile file, Func<long, CancellationToken, Task> downloadProgress, CancellationToken cancellationToken);

        protected abstract Task<StorageFile> DoUploadFileAsync(FileUploadInfo fileUploadInfo, Func<long, CancellationToken, Task> uploadProgress, CancellationToken cancellationToken);

        protected abstract Task<CheckFileIntegrityResult> DoCheckFileChecksumAsync(Stream localStream, StorageFile remoteFile, bool forcibly, SimpleProgressDelegate validationProgress, CancellationToken cancellationToken);

        public abstract IAsyncEnumerable<StorageObject> EnumerateObjectsAsync(StorageObjectId directoryId, string draftMask = null, StorageObjectTypeEnum objectTypes = StorageObjectTypeEnum.Directory | StorageObjectTypeEnum.File);

        protected static string BytesToHexString(byte[] bytes) => HashCodeUtils.ToHexString(bytes, false);

        /// <summary>
        /// Exponential backoff of 2^attemptNumber seconds: attempt 0 gives 1s, attempt 2 gives 4s
        /// and attempt 4 gives 16s.
        /// </summary>
        protected static TimeSpan GetDelayByAttemptNumber(int attemptNumber) => TimeSpan.FromSeconds(Math.Pow(2d, attemptNumber));

        /// <summary>
        /// A name is valid only if it is non-empty, is not reserved (when a reserved regex exists)
        /// and contains no invalid-character match; objectType is not used here but is available to
        /// overrides.
        /// </summary>
        protected virtual bool IsObjectNameValid(string objectName, StorageObjectTypeEnum objectType)
        {
            return !string.IsNullOrEmpty(objectName)
                && !(GetReservedObjectNamesRegex()?.IsMatch(objectName) ?? false)
                && !GetInvalidObjectNameCharsRegex().IsMatch(objectName);
        }

        /// <summary>
        /// The default retry count, which subclasses can override.
        /// </summary>
        protected virtual int GetMaxRetries() => 4;

        protected virtual StorageInvalidFileNameException CreateInvalidFileNameException(string fileName, Exception innerException)
            => new StorageInvalidFileNameException(fileName, innerException);

        protected virtual StorageInvalidDirectoryNameException CreateInvalidDirectoryNameException(string directoryName, Exception innerException)
            => new StorageInvalidDirectoryNameException(directoryName, innerException);

        /// <summary>
        /// Builds the exception message from the backend's display path rather than the raw object
        /// id.
        /// </summary>
        protected virtual StorageFileNotFoundException CreateFileNotFoundException(StorageObjectId fileId, Exception innerException = null)
            => new StorageFileNotFoundException(GetObjectDisplayPath(fileId), innerException);

        protected virtual StorageDirectoryNotFoundException CreateDirectoryNotFoundException(StorageObjectId directoryId, Exception innerException)
            => new StorageDirectoryNotFoundException(GetObjectDisplayPath(directoryId), innerException);

        /// <summary>
        /// A reserved name is returned at once with '_' prepended, so any invalid characters in it
        /// are left as they are. Every other name has each invalid-character match replaced by one
        /// '_'. For example, if ':' is invalid, "a:b" becomes "a_b".
        /// </summary>
        protected virtual string DoEscapeObjectName(string objectName)
        {
            if (GetReservedObjectNamesRegex()?.IsMatch(objectName) ?? false)
            {
                return CharToReplaceInvalidChars + objectName;
            }

            return GetInvalidObjectNameCharsRegex().Replace(objectName, CharToReplaceInvalidChars.ToString());
        }

        /// <summary>
        /// By default no work is done: the stream, directory and name are just wrapped. Overrides
        /// can do real preparation and report through preparationProgress.
        /// </summary>
        protected virtual Task<FileUploadInfo> DoPrepareFileForUploadAsync(Stream sourceStream, StorageDirectory directory, string fileName, SimpleProgressDelegate preparationProgress, CancellationToken cancellationToken)
        {
            return Task.FromResult(new FileUploadInfo(sourceStream, directory, fileName));
        }

        /// <summary>
        /// A length mismatch is reported by throwing rather than by returning Skipped. An unknown
        /// remote length is treated as a programming error. localStream must support Length.
        /// </summary>
        protected virtual Task<CheckFileIntegrityResult> DoCheckFileSizeAsync(Stream localStream, StorageFile remoteFile, CancellationToken cancellationToken)
        {
            if (remoteFile.IsUnknownLength)
            {
                throw new Tortevik.Common.DevException("Unknown file size.");
            }

            if (localStream.Length != remoteFile.Length)
            {
                throw StorageObjectSizeException.LocalFileSizeNotMatch(localStream.Length, remoteFile.Length);
            }

            return Task.FromResult(new CheckFileIntegrityResult { Skipped = false, StorageFile = remoteFile });
        }

        public string EscapeObjectName(string objectName) => DoEscapeObjectName(objectName);

        public string GetRootPath() => DoGetRootPath();

        public string GetObjectDisplayPath(StorageObjectId objectId) => DoGetObjectDisplayPath(objectId);

        public Task<StorageLocationInfo> GetLocationInfoAsync(CancellationToken cancellationToken = default)
            => DoGetLocationInfoAsync(cancellationToken);

        public Task<IStorageMetadata> GetMetadataAsync(CancellationToken cancellationToken = default)
            => DoGetMetadataAsync(cancellationToken);

        public Task<IEnumerable<StorageObject>> GetObjectInfoAsync(StorageObjectId objectId, StorageObjectTypeEnum expectedObjectType = StorageObjectTypeEnum.Directory | StorageObjectTypeEnum.File, CancellationToken cancellationToken = default)
            => DoGetObjectInfoAsync(objectId, expectedObjectType, cancellationToken);

        /// <summary>
        /// This method is not async, so an invalid name throws directly from the call before any
        /// task is returned, and the backend is never reached.
        /// </summary>
        public Task<StorageDirectory> CreateDirectoryAsync(StorageObjectId directoryId, string directoryName, CancellationToken cancellationToken = default)
        {
            if (!IsObjectNameValid(directoryName, StorageObjectTypeEnum.Directory))
            {
                throw CreateInvalidDirectoryNameException(directoryName, null);
            }

            return DoCreateDirectoryAsync(directoryId, directoryName, cancellationToken);
        }

        public Task DeleteFileAsync(StorageObjectId fileId, CancellationToken cancellationToken = default)
            => DoDeleteFileAsync(fileId, cancellationToken);

        /// <summary>
        /// The target stream must be at position 0 and empty. A zero-length remote file is returned
        /// early, without calling the backend or reporting any progress.
        /// </summary>
        public async Task<StorageFile> DownloadFileAsync(Stream targetStream, StorageObjectId fileId, TransferProgressDelegate transferProgress = null, CancellationToken cancellationToken = default)
        {
            long totalTransferred = 0L;
            long fileSize = 0L;

            // Backends report deltas, not totals. Each delta is added to the running total
            // atomically, and the callback gets the new total with fileSize. For example, two
            // 4096-byte chunks of a 10000-byte file report 4096/10000 and then 8192/10000. A
            // callback exception is logged, or dropped once cancellation is requested. The total
            // still grows when there is no callback or the token is cancelled.
            async Task NotifyDownloadProgress(long transferred, CancellationToken token)
            {
                if (transferProgress != null && !token.IsCancellationRequested)
                {
                    try
                    {
                        await transferProgress(Interlocked.Add(ref totalTransferred, transferred), fileSize, token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            Logger?.LogWarning(ex, "Failed to notify about the download progress.");
                        }
                    }
                }
                else
                {
                    Interlocked.Add(ref totalTransferred, transferred);
                }
            }

            if (targetStream.Position != 0L)
            {
                // The format argument 0 is the expected stream position.
                throw new ArgumentException(string.Format(StorageStrings.ERROR_InvalidStreamPosition1, 0), nameof(targetStream));
            }

            if (targetStream.Length != 0L)
            {
                throw new ArgumentException(string.Format(StorageStrings.ERROR_InvalidStreamSize1, 0), nameof(targetStream));
            }

            StorageFile storageFile = await this.GetFileInfoAsync(fileId, cancellationToken).ConfigureAwait(false);
            // The local function captures fileSize by reference, so it must be set here before the
            // first notification.
            fileSize = storageFile.Length;
            if (fileSize == 0L)
            {
                return storageFile;
            }

            totalTransferred = 0L;
            // Sends an initial 0-of-fileSize report before the backend starts sending increments.
            await NotifyDownloadProgress(0L, cancellationToken).ConfigureAwait(false);
            return await DoDownloadFileAsync(targetStream, storageFile, NotifyDownloadProgress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The directory is resolved first, so a missing directory fails before any preparation
        /// work. On success the caller owns the returned FileUploadInfo and must dispose it.
        /// </summary>
        public async Task<FileUploadInfo> PrepareFileForUploadAsync(Stream sourceStream, StorageObjectId directoryId, string fileName, SimpleProgressDelegate preparationProgress = null, CancellationToken cancellationToken = default)
        {
            StorageDirectory storageDirectory = await this.GetDirectoryInfoAsync(directoryId, cancellationToken).ConfigureAwait(false);
            // The backend always gets a usable callback; the final 100% report below goes only to
            // a real caller callback.
            FileUploadInfo result = await DoPrepareFileForUploadAsync(sourceStream, storageDirectory, fileName, preparationProgress ?? EmptyProgressD, cancellationToken).ConfigureAwait(false);
            try
            {
                if (preparationProgress != null)
                {
                    await preparationProgress(100d, cancellationToken).ConfigureAwait(false);
                }

                return result;
            }
            catch
            {
                // If the final progress report throws, the prepared info is disposed before
                // rethrowing, so a failed call leaves nothing undisposed.
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Only the file name and the stream position are checked. The reported total size is the
        /// source stream's Length, so that stream must support Length.
        /// </summary>
        public async Task<StorageFile> UploadFileAsync(FileUploadInfo fileUploadInfo, TransferProgressDelegate transferProgress = null, CancellationToken cancellationToken = default)
        {
            long totalTransferred = 0L;
            long fileSize = 0L;

            async Task NotifyUploadProgress(long transferred, CancellationToken token)
            {
                if (transferProgress != null && !token.IsCancellationRequested)
                {
                    try
                    {
                        await transferProgress(Interlocked.Add(ref totalTransferred, transferred), fileSize, token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            Logger?.LogWarning(ex, "Failed to notify about the upload progress.");
                        }
                    }
                }
                else
                {
                    Interlocked.Add(ref totalTransferred, transferred);
                }
            }

            if (!IsObjectNameValid(fileUploadInfo.FileName, StorageObjectTypeEnum.File))
            {
                throw CreateInvalidFileNameException(fileUploadInfo.FileName, null);
            }

            if (fileUploadInfo.SourceStream.Position != 0L)
            {
                throw new ArgumentException(string.Format(StorageStrings.ERROR_InvalidStreamPosition1, 0), nameof(fileUploadInfo));
            }

            fileSize = fileUploadInfo.SourceStream.Length;
            totalTransferred = 0L;
            // Same pattern as the download: the counter is reset and 0 is reported before the
            // backend reports its increments.
            await NotifyUploadProgress(0L, cancellationToken).ConfigureAwait(false);
            return await DoUploadFileAsync(fileUploadInfo, NotifyUploadProgress, cancellationToken).ConfigureAwait(false);
        }

        public async Task<StorageFile> UploadFileAsync(Stream sourceStream, StorageObjectId directoryId, string fileName, TransferProgressDelegate transferProgress = null, CancellationToken cancellationToken = default)
        {
            // No preparation progress is requested here. The using block disposes the prepared
            // info whether or not the upload succeeds.
            using (FileUploadInfo fileUploadInfo = await PrepareFileForUploadAsync(sourceStream, directoryId, fileName, null, cancellationToken).ConfigureAwait(false))
            {
                return await UploadFileAsync(fileUploadInfo, transferProgress, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// With no checkType, the size check runs and then the checksum check with forcibly set to
        /// false. With explicit flags, only the requested checks run, and the checksum uses
        /// forcibly set to true. The result holds the flags of checks actually performed. For
        /// example, requesting Checksum when the backend skips it returns 0.
        /// </summary>
        public async Task<FileIntegrityCheckTypeEnum> CheckFileIntegrityAsync(Stream localStream, StorageFile remoteFile, FileIntegrityCheckTypeEnum? checkType = default, SimpleProgressDelegate validationProgress = null, CancellationToken cancellationToken = default)
        {
            // Reassigns the captured parameter so the checksum step uses any StorageFile refreshed
            // by the size step.
            void UpdateRemoteFile(CheckFileIntegrityResult checkResult)
            {
                if (checkResult.StorageFile != null)
                {
                    remoteFile = checkResult.StorageFile;
                }
            }

            // A value of 0 means no check was performed.
            FileIntegrityCheckTypeEnum result = 0;
            if (!checkType.HasValue)
            {
                CheckFileIntegrityResult checkResult = await DoCheckFileSizeAsync(localStream, remoteFile, cancellationToken).ConfigureAwait(false);
                UpdateRemoteFile(checkResult);
                if (!checkResult.Skipped)
                {
                    result |= FileIntegrityCheckTypeEnum.Size;
                }

                checkResult = await DoCheckFileChecksumAsync(localStream, remoteFile, false, validationProgress ?? EmptyProgressD, cancellationToken).ConfigureAwait(false);
                UpdateRemoteFile(checkResult);
                if (!checkResult.Skipped)
                {
                    result |= FileIntegrityCheckTypeEnum.Checksum;
                }
            }
            else
            {
                if (checkType.Value.HasFlag(FileIntegrityCheckTypeEnum.Size))
                {
                    CheckFileIntegrityResult checkResult = await DoCheckFileSizeAsync(localStream, remoteFile, cancellationToken).ConfigureAwait(false);
                    UpdateRemoteFile(checkResult);
                    if (!checkResult.Skipped)
                    {
                        result |= FileIntegrityCheckTypeEnum.Size;
                    }
                }

                if (checkType.Value.HasFlag(FileIntegrityCheckTypeEnum.Checksum))
                {
                    CheckFileIntegrityResult checkResult = await DoCheckFileChecksumAsync(localStream, remoteFile, true, validationProgress ?? EmptyProgressD, cancellationToken).ConfigureAwait(false);
                    UpdateRemoteFile(checkResult);
                    if (!checkResult.Skipped)
                    {
                        result |= FileIntegrityCheckTypeEnum.Checksum;
                    }
                }
            }

            // The 100% report is sent even when every check was skipped or none was requested.
            if (validationProgress != null)
            {
                await validationProgress(100d, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Suppresses finalization; subclasses that hold resources override this method.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Skipped set to true means the check was not performed and adds no flag to the result. A
        /// non-null StorageFile replaces the remote file for later steps.
        /// </summary>
        protected class CheckFileIntegrityResult
        {
            public bool Skipped { get; set; }

            public StorageFile StorageFile { get; set; }
        }
    }
}
