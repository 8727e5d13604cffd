/*
 * Contract for a storage object handler: browse, create, transfer, delete and verify objects
 * addressed by StorageObjectId, plus two progress callback shapes. Uploads can run in one step
 * from a stream. They can also run in two steps, where PrepareFileForUploadAsync returns a
 * FileUploadInfo that the other UploadFileAsync overload takes. Both callbacks return tasks and
 * receive the cancellation token, so they can await their own work and observe cancellation.
 */
using System.Collections.Generic;
using System.IO;
using Tortevik.SqlBak3.Common.Storage;

#pragma warning disable CS0618 // Type or member is obsolete

namespace Tortevik.SqlBak3.App.Storage.Common;

/// <summary>
/// total is nullable, so a transfer can report progress while its full size is still unknown.
/// </summary>
public delegate Task TransferProgressDelegate(long transferred, long? total, CancellationToken cancellationToken);

public delegate Task SimpleProgressDelegate(double percent, CancellationToken cancellationToken);

/// <summary>
/// Because the interface extends IDisposable, each handler should be disposed once its owner is
/// finished with it.
/// </summary>
public interface IStorageObjectsHandler : IDisposable
{
    public IStorageSettingsBase StorageSettings { get; }

    [Obsolete]
    string GetRootPath();

    string EscapeObjectName(string objectName);

    string GetObjectDisplayPath(StorageObjectId objectId);

    Task<StorageLocationInfo> GetLocationInfoAsync(CancellationToken cancellationToken = default);

    Task<IStorageMetadata> GetMetadataAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a sequence rather than a single object. expectedObjectType defaults to Any, which
    /// leaves the object kind unrestricted.
    /// </summary>
    Task<IEnumerable<StorageObject>> GetObjectInfoAsync(StorageObjectId objectId,
        StorageObjectTypeEnum expectedObjectType = StorageObjectTypeEnum.Any,
        CancellationToken cancellationToken = default);

    Task<StorageDirectory> CreateDirectoryAsync(StorageObjectId directoryId, string directoryName, CancellationToken cancellationToken = default);

    Task<StorageFile> DownloadFileAsync(Stream targetStream, StorageObjectId fileId,
        TransferProgressDelegate? transferProgress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The FileUploadInfo returned here is the input to the first UploadFileAsync overload.
    /// </summary>
    Task<FileUploadInfo> PrepareFileForUploadAsync(Stream sourceStream, StorageObjectId directoryId, string fileName,
        SimpleProgressDelegate? preparationProgress = null, CancellationToken cancellationToken = default);

    Task<StorageFile> UploadFileAsync(FileUploadInfo fileUploadInfo, TransferProgressDelegate? transferProgress = null, CancellationToken cancellationToken = default);

    Task<StorageFile> UploadFileAsync(Stream sourceStream, StorageObjectId directoryId, string fileName, TransferProgressDelegate? transferProgress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Results stream lazily through the async enumerable. objectTypes defaults to Any.
    /// </summary>
    IAsyncEnumerable<StorageObject> EnumerateObjectsAsync(StorageObjectId directoryId, string? draftMask = null,
        StorageObjectTypeEnum objectTypes = StorageObjectTypeEnum.Any);

    Task DeleteFileAsync(StorageObjectId fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Compares a local stream with a remote file. checkType defaults to null, and progress goes
    /// through the optional validationProgress callback.
    /// </summary>
    Task<FileIntegrityCheckTypeEnum> CheckFileIntegrityAsync(Stream localStream, StorageFile remoteFile, FileIntegrityCheckTypeEnum? checkType = null,
        SimpleProgressDelegate? validationProgress = null, CancellationToken cancellationToken = default);
}
