/*
 * Carries out storage operations on a file system directory tree under the configured path. Each
 * operation that touches an object's path goes through RunAsync. RunAsync opens the network
 * connection once, keeps it until Dispose, turns the object ID into a full path held inside the
 * root by GetFullPath, and maps file system exceptions to storage ones. An upload first checks
 * free space, then copies into a temporary file and moves it onto the final name. Downloads and
 * uploads both copy through CopyAsync, which reports progress once per buffer, and listing reads
 * one directory level before filtering by object type.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Storage.Folder;

/// <summary>
/// A storage in a local or mounted folder, or in a network share (a UNC path, Windows only).
/// </summary>
public sealed class FolderObjectsHandler : AbstractStorageObjectsHandler
{
    /// <summary>
    /// Used both as the FileStream buffer size and as the size of the copy buffer in CopyAsync.
    /// </summary>
    private const int BufferSize = 81920;

    private readonly IStorageSettings _storageSettings;

    /// <summary>
    /// Created on the first RunAsync and released in Dispose; it is null until then.
    /// </summary>
    private IDisposable? _networkConnection;

    public interface IStorageSettings : IStorageSettingsBase
    {
        string? UserName { get; }

        string? Password { get; }
    }

    /// <summary>
    /// MaxFileSize is always long.MaxValue here, and the two sizes are null when the root is a UNC
    /// share.
    /// </summary>
    private sealed record FolderMetadata(long? TotalSize, long? FreeSize, long MaxFileSize) : IStorageMetadata;

    public FolderObjectsHandler(IStorageSettings storageSettings, ILogger<FolderObjectsHandler> logger)
        : base(logger)
    {
        _storageSettings = storageSettings;
    }

    /// <summary>
    /// Resolves an object ID against the root and rejects any result outside it. With root /data,
    /// a/b gives /data/a/b. a/../../etc gives /etc, whose path from the root is ../etc, so it is
    /// rejected. The root itself gives "." and passes. On Windows a path on another drive comes
    /// back rooted and is rejected too.
    /// </summary>
    private string GetFullPath(StorageObjectId objectId)
    {
        var rootPath = Path.GetFullPath(_storageSettings.Path);
        // The object ID's separator is replaced with the platform's before combining, so
        // GetFullPath can collapse . and .. segments. A rooted relative path replaces the root in
        // Path.Combine, and the check below then catches it.
        var fullPath = Path.GetFullPath(Path.Combine(rootPath, objectId.RelativePath.Replace(StorageObjectId.DirectorySeparatorChar, Path.DirectorySeparatorChar)));
        var pathFromRoot = Path.GetRelativePath(rootPath, fullPath);

        if (pathFromRoot == ".." || pathFromRoot.StartsWith(".." + Path.DirectorySeparatorChar) || Path.IsPathRooted(pathFromRoot))
        {
            throw new StorageInvalidPathException(objectId.RelativePath, new Exception(StorageStrings.ERROR_PathOutsideRoot));
        }

        return fullPath;
    }

    /// <summary>
    /// Connects the network share on first use, then runs the action on the full path of the object and turns file system errors into storage ones.
    /// </summary>
    private async Task<T> RunAsync<T>(StorageObjectId objectId, StorageObjectTypeEnum objectType, Func<string, Task<T>> action, CancellationToken cancellationToken)
    {
        // With ??=, a failed connect leaves the field null, so the next call tries again.
        try
        {
            _networkConnection ??= NetworkConnectionHelper.CreateNetworkConnection(_storageSettings.Path, _storageSettings.UserName, _storageSettings.Password, cancellationToken);
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            // The filter above excludes cancellation, so callers see a cancelled connect as
            // cancellation, not as a connection failure.
            throw new StorageConnectionException(e);
        }

        try
        {
            // GetFullPath runs inside this try, so its exceptions go through the same mapping as
            // those of the action.
            return await action(GetFullPath(objectId)).ConfigureAwait(false);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            // The expected object type decides which not-found error is raised, because the file
            // system exception alone does not tell a missing file from a missing directory.
            throw objectType == StorageObjectTypeEnum.File ? CreateFileNotFoundException(objectId, e) : CreateDirectoryNotFoundException(objectId, e);
        }
        catch (UnauthorizedAccessException e)
        {
            throw StorageSecurityException.PathAccessDenied(GetObjectDisplayPath(objectId), e);
        }
        catch (Exception e) when (e is not StorageException && !e.IsCancellationException(cancellationToken))
        {
            // Any other exception that is not already a storage exception is wrapped, and the
            // original is kept as the inner exception.
            throw new StorageUnexpectedException(e);
        }
    }

    /// <summary>
    /// Copies until ReadAsync returns 0 and passes each chunk's byte count, not the running total,
    /// to progress. When every read fills the buffer, a 200000-byte stream gives calls with 81920,
    /// 81920 and 36160 and returns 200000.
    /// </summary>
    private static async Task<long> CopyAsync(Stream source, Stream target, Func<long, CancellationToken, Task> progress, CancellationToken cancellationToken)
    {
        var buffer = new byte[BufferSize];
        long transferred = 0L;
        int count;

        while ((count = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, count), cancellationToken).ConfigureAwait(false);
            transferred += count;
            await progress(count, cancellationToken).ConfigureAwait(false);
        }

        return transferred;
    }

    protected override Regex GetReservedObjectNamesRegex() => FileUtils.GetReservedFileNamesRegex();

    protected override Regex GetInvalidObjectNameCharsRegex() => FileUtils.GetInvalidFileNameCharsRegex();

    protected override IStorageSettingsBase GetStorageSettings() => _storageSettings;

    protected override string DoGetRootPath() => _storageSettings.Path;

    /// <summary>
    /// Never throws: when the path cannot be resolved, for example because it leaves the root, the
    /// warning is logged and the relative path is shown.
    /// </summary>
    protected override string DoGetObjectDisplayPath(StorageObjectId objectId)
    {
        try
        {
            return GetFullPath(objectId);
        }
        catch (Exception e)
        {
            Logger?.LogWarning(e, "Failed to convert relative path to absolute path. Path: \"{path}\".", objectId.RelativePath);
            return objectId.RelativePath;
        }
    }

    protected override Task<StorageLocationInfo> DoGetLocationInfoAsync(CancellationToken cancellationToken)
        => Task.FromResult(new StorageLocationInfo(("path", GetFullPath(StorageObjectId.RootDirectory))));

    /// <summary>
    /// A missing root is raised as DirectoryNotFoundException so that RunAsync maps it to the
    /// storage directory-not-found error.
    /// </summary>
    protected override Task<IStorageMetadata> DoGetMetadataAsync(CancellationToken cancellationToken)
        => RunAsync<IStorageMetadata>(StorageObjectId.RootDirectory, StorageObjectTypeEnum.Directory, rootPath =>
        {
            if (!Directory.Exists(rootPath))
            {
                throw new DirectoryNotFoundException();
            }

            // Windows gives no drive for a network share
            var drive = rootPath.StartsWith(@"\\") ? null : new DriveInfo(rootPath);

            // With no drive both sizes are null, and the free-space check in DoUploadFileAsync
            // then passes.
            return Task.FromResult<IStorageMetadata>(new FolderMetadata(drive?.TotalSize, drive?.AvailableFreeSpace, long.MaxValue));
        }, cancellationToken);

    /// <summary>
    /// Returns a one-item list when the path exists as an allowed type, or an empty list otherwise.
    /// When both flags are set, the directory check runs first.
    /// </summary>
    protected override Task<IEnumerable<StorageObject>> DoGetObjectInfoAsync(StorageObjectId objectId, StorageObjectTypeEnum expectedObjectType, CancellationToken cancellationToken)
        => RunAsync<IEnumerable<StorageObject>>(objectId, expectedObjectType, fullPath => Task.FromResult<IEnumerable<StorageObject>>(
            expectedObjectType.HasFlag(StorageObjectTypeEnum.Directory) && Directory.Exists(fullPath) ? [new StorageDirectory(objectId)]
            : expectedObjectType.HasFlag(StorageObjectTypeEnum.File) && File.Exists(fullPath) ? [new StorageFile(objectId, new FileInfo(fullPath).Length)]
            : []), cancellationToken);

    /// <summary>
    /// The parent must exist, and a file with the new name raises
    /// StorageFileAlreadyExistsException. An existing directory is not an error, because
    /// Directory.CreateDirectory succeeds on it.
    /// </summary>
    protected override Task<StorageDirectory> DoCreateDirectoryAsync(StorageObjectId directoryId, string directoryName, CancellationToken cancellationToken)
        => RunAsync(directoryId, StorageObjectTypeEnum.Directory, directoryPath =>
        {
            var relativePath = StorageObjectId.BuildNormalizedRelativePath(directoryId.RelativePath, directoryName);
            var fullPath = Path.Combine(directoryPath, directoryName);

            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException();
            }

            if (File.Exists(fullPath))
            {
                throw new StorageFileAlreadyExistsException(fullPath);
            }

            Directory.CreateDirectory(fullPath);

            return Task.FromResult(new StorageDirectory(relativePath));
        }, cancellationToken);

    protected override Task DoDeleteFileAsync(StorageObjectId fileId, CancellationToken cancellationToken)
        => RunAsync(fileId, StorageObjectTypeEnum.File, fullPath =>
        {
            // Checked explicitly because File.Delete does not throw for a missing file; RunAsync
            // maps this exception to the storage not-found error.
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException();
            }

            File.Delete(fullPath);

            return Task.FromResult(true);
        }, cancellationToken);

    protected override Task<StorageFile> DoDownloadFileAsync(Stream targetStream, StorageFile file, Func<long, CancellationToken, Task> downloadProgress, CancellationToken cancellationToken)
        => RunAsync(file.ObjectId, StorageObjectTypeEnum.File, async fullPath =>
        {
            // FileShare.Read lets other readers open the file during the download, and the last
            // argument asks for asynchronous I/O.
            await using var sourceStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, true);
            var length = await CopyAsync(sourceStream, targetStream, downloadProgress, cancellationToken).ConfigureAwait(false);

            // The size returned is the number of bytes copied, not the size stored in the given
            // file.
            return new StorageFile(file.ObjectId, length);
        }, cancellationToken);

    protected override async Task<StorageFile> DoUploadFileAsync(FileUploadInfo fileUploadInfo, Func<long, CancellationToken, Task> uploadProgress, CancellationToken cancellationToken)
    {
        // Directory must be set for a folder upload.
        var directoryId = fileUploadInfo.Directory!.ObjectId;
        var sourceStream = fileUploadInfo.SourceStream;
        var metadata = await DoGetMetadataAsync(cancellationToken).ConfigureAwait(false);

        // A null FreeSize makes the lifted comparison false, so no limit applies; with 5 GB free
        // and a 6 GB stream, StorageNotEnoughSpaceException is thrown. The source stream must
        // support Length.
        if (metadata.FreeSize < sourceStream.Length)
        {
            throw new StorageNotEnoughSpaceException(sourceStream.Length, metadata.FreeSize.Value);
        }

        return await RunAsync(directoryId, StorageObjectTypeEnum.Directory, async directoryPath =>
        {
            var fullPath = Path.Combine(directoryPath, fileUploadInfo.FileName);
            // Writing to name.uploading and moving the file afterwards keeps a partial file from
            // appearing under the final name.
            var temporaryPath = fullPath + ".uploading";
            long length;

            try
            {
                // The using block closes the file before the move, which could not rename a file
                // still held open with FileShare.None.
                await using (var targetStream = new FileStream(temporaryPath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, true))
                {
                    length = await CopyAsync(sourceStream, targetStream, uploadProgress, cancellationToken).ConfigureAwait(false);
                }

                // Passing true replaces an existing file of the same name.
                File.Move(temporaryPath, fullPath, true);
            }
            catch
            {
                // Removes the partial file on any failure, cancellation included, then rethrows
                // for RunAsync to map.
                File.Delete(temporaryPath);
                throw;
            }

            return new StorageFile(StorageObjectId.BuildNormalizedRelativePath(directoryId.RelativePath, fileUploadInfo.FileName), length);
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// When forcibly is set, the local stream and the stored file are hashed with the same MD5
    /// instance and the hex strings are compared.
    /// </summary>
    protected override Task<CheckFileIntegrityResult> DoCheckFileChecksumAsync(Stream localStream, StorageFile remoteFile, bool forcibly, SimpleProgressDelegate validationProgress, CancellationToken cancellationToken)
        => forcibly
            ? RunAsync(remoteFile.ObjectId, StorageObjectTypeEnum.File, async fullPath =>
            {
                using var hashAlgorithm = CustomMD5.Create();
                var checksumCalculated = BytesToHexString(await hashAlgorithm.ComputeStreamHashAsync(localStream, cancellationToken).ConfigureAwait(false));

                await using var remoteStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, true);
                var checksumExpected = BytesToHexString(await hashAlgorithm.ComputeHashAsync(remoteStream, cancellationToken).ConfigureAwait(false));

                // On a mismatch the message lists the stored file's hash as expected and the local
                // one as calculated.
                if (checksumCalculated != checksumExpected)
                {
                    throw StorageObjectChecksumException.LocalFileChecksumNotMatch(checksumCalculated, checksumExpected);
                }

                return new CheckFileIntegrityResult { Skipped = false, StorageFile = remoteFile };
            }, cancellationToken)
            // A folder keeps no checksums: only a forced check reads the file back.
            : Task.FromResult(new CheckFileIntegrityResult { Skipped = true });

    /// <summary>
    /// Passes no token itself, but a token given through WithCancellation reaches the iterator
    /// because of EnumeratorCancellation.
    /// </summary>
    public override IAsyncEnumerable<StorageObject> EnumerateObjectsAsync(StorageObjectId directoryId, string? draftMask = null, StorageObjectTypeEnum objectTypes = StorageObjectTypeEnum.Any)
    {
        return DoEnumerateObjectsAsync(directoryId, draftMask, objectTypes, default);
    }

    private async IAsyncEnumerable<StorageObject> DoEnumerateObjectsAsync(StorageObjectId directoryId, string? draftMask, StorageObjectTypeEnum objectTypes,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The whole directory level is read into an array before the first item is yielded, so a
        // failure to read it shows up on the first MoveNextAsync. The mask is given to
        // GetFileSystemInfos as a wildcard pattern.
        var items = await RunAsync(directoryId, StorageObjectTypeEnum.Directory,
            directoryPath => Task.FromResult(new DirectoryInfo(directoryPath).GetFileSystemInfos(draftMask.NotNullOrEmpty("*")!)), cancellationToken).ConfigureAwait(false);

        foreach (var item in items)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var relativePath = StorageObjectId.BuildNormalizedRelativePath(directoryId.RelativePath, item.Name);
            // Any entry that is not a FileInfo is treated as a directory.
            StorageObject storageObject = item is FileInfo fileInfo ? new StorageFile(relativePath, fileInfo.Length) : new StorageDirectory(relativePath);

            // Filtering happens after the listing, so objectTypes File still reads directory
            // entries but yields only files.
            if (objectTypes.HasFlag(storageObject.ObjectType))
            {
                yield return storageObject;
            }
        }
    }

    public override void Dispose()
    {
        // Interlocked.Exchange takes the connection out once, so a second Dispose finds null and
        // does not dispose it again.
        Interlocked.Exchange(ref _networkConnection, null)?.Dispose();

        base.Dispose();
    }
}
