/*
 * Extension methods that let callers work with normalized relative paths on an
 * IStorageObjectsHandler instead of resolved objects. Each path-based operation first resolves the
 * path to its file or directory, then passes that object's ObjectId to the handler's id-based
 * operation. Paths use '/' as the separator and must pass StorageObjectId validation, so an
 * invalid path throws StorageInvalidPathException as soon as an id is built.
 */
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.Common.Storage;
using System.Runtime.CompilerServices;

namespace Tortevik.SqlBak3.App.Storage.Common;

public static class IStorageObjectsHandlerExtension
{
  public static async Task<StorageFile> UploadFileAsync(
    this IStorageObjectsHandler handler,
    Stream sourceStream,
    string normalizedRelativeFilePath,
    TransferProgressDelegate? transferProgress = null,
    CancellationToken cancellationToken = default)
  {
    // Splits at the last '/': "a/b/c.bak" gives directory "a/b" and name "c.bak", while a single
    // segment such as "c.bak" gives directory "", the root. The directory is looked up, not
    // created, so it must already exist.
    var pathSegments = normalizedRelativeFilePath.Split(StorageObjectId.DirectorySeparatorChar);
    var directoryPath = string.Join(StorageObjectId.DirectorySeparatorChar, pathSegments.Take(pathSegments.Length - 1));
    // Split always returns at least one element, so the empty-string fallback is only a guard.
    var fileName = pathSegments.LastOrDefault() ?? string.Empty;
    // The handler's upload needs the directory's ObjectId, which keeps any native id the lookup
    // returned.
    var directory = await handler.GetDirectoryInfoAsync(directoryPath, cancellationToken).ConfigureAwait(false);
    var result = await handler.UploadFileAsync(sourceStream, directory.ObjectId, fileName, transferProgress, cancellationToken).ConfigureAwait(false);

    return result;
  }

  /// <summary>
  /// Works in two steps: it looks the file up by path so its ObjectId is known, then downloads
  /// through the handler's id-based overload into targetStream.
  /// </summary>
  public static async Task<StorageFile> DownloadFileAsync(
    this IStorageObjectsHandler handler,
    Stream targetStream,
    string normalizedRelativeFilePath,
    TransferProgressDelegate? transferProgress = null,
    CancellationToken cancellationToken = default)
  {
    var file = await handler.GetFileInfoAsync(normalizedRelativeFilePath, cancellationToken).ConfigureAwait(false);
    var result = await handler.DownloadFileAsync(targetStream, file.ObjectId, transferProgress, cancellationToken).ConfigureAwait(false);

    return result;
  }

  public static async Task<StorageFile> DownloadFileAsync(
    this IStorageObjectsHandler handler,
    Stream targetStream,
    StorageObjectId directoryId,
    string fileName,
    TransferProgressDelegate? transferProgress = null,
    CancellationToken cancellationToken = default)
  {
    var file = await handler.GetFileInfoAsync(directoryId, fileName, cancellationToken).ConfigureAwait(false);
    var result = await handler.DownloadFileAsync(targetStream, file.ObjectId, transferProgress, cancellationToken).ConfigureAwait(false);

    return result;
  }

  /// <summary>
  /// Deleting also resolves the file first, so a missing file fails at the lookup, before the
  /// handler's delete is called.
  /// </summary>
  public static async Task DeleteFileAsync(
    this IStorageObjectsHandler handler,
    StorageObjectId directoryId,
    string fileName,
    CancellationToken cancellationToken = default)
  {
    var file = await handler.GetFileInfoAsync(directoryId, fileName, cancellationToken).ConfigureAwait(false);

    await handler.DeleteFileAsync(file.ObjectId, cancellationToken).ConfigureAwait(false);
  }

  public static async Task DeleteFileAsync(
    this IStorageObjectsHandler handler,
    string normalizedRelativeFilePath,
    CancellationToken cancellationToken = default)
  {
    var file = await handler.GetFileInfoAsync(normalizedRelativeFilePath, cancellationToken).ConfigureAwait(false);

    await handler.DeleteFileAsync(file.ObjectId, cancellationToken).ConfigureAwait(false);
  }

  /// <summary>
  /// Wrapped in a local iterator, so the directory lookup is deferred until the first MoveNextAsync
  /// rather than running when this method is called. A missing directory therefore throws during
  /// iteration.
  /// </summary>
  public static IAsyncEnumerable<StorageObject> EnumerateObjectsAsync(
    this IStorageObjectsHandler handler,
    string normalizedRelativeDirectoryPath,
    string? draftMask = null,
    StorageObjectTypeEnum objectTypes = StorageObjectTypeEnum.Any)
  {
    return enumerateObjectsCoreAsync(cancellationToken: default);

    // [EnumeratorCancellation] binds a token supplied through WithCancellation on the returned
    // sequence to this parameter, because the outer method takes no token.
    async IAsyncEnumerable<StorageObject> enumerateObjectsCoreAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
      var currentDir = await handler.GetDirectoryInfoAsync(normalizedRelativeDirectoryPath, cancellationToken).ConfigureAwait(false);

      await foreach (var objectInfo in handler.EnumerateObjectsAsync(currentDir.ObjectId, draftMask, objectTypes).WithCancellation(cancellationToken).ConfigureAwait(false))
      {
        yield return objectInfo;
      }
    }
  }

  /// <summary>
  /// Only builds and validates the id. The handler may return an empty collection, and nothing here
  /// throws for a missing object.
  /// </summary>
  public static Task<IEnumerable<StorageObject>> GetObjectInfoAsync(
      this IStorageObjectsHandler handler,
      string normalisedRelativePath,
      StorageObjectTypeEnum expectedObjectType = StorageObjectTypeEnum.Any,
      CancellationToken cancellationToken = default)
  {
    var id = new StorageObjectId(normalisedRelativePath);

    return handler.GetObjectInfoAsync(id, expectedObjectType, cancellationToken);
  }

  /// <summary>
  /// Asks the handler for File objects at the id and keeps the first StorageFile; OfType drops
  /// objects of any other runtime type. An empty result throws StorageFileNotFoundException with
  /// the handler's display path.
  /// </summary>
  public static async Task<StorageFile> GetFileInfoAsync(
      this IStorageObjectsHandler handler,
      StorageObjectId fileId,
      CancellationToken cancellationToken = default)
  {
    var objectCollection = await handler.GetObjectInfoAsync(
        fileId,
        StorageObjectTypeEnum.File,
        cancellationToken).ConfigureAwait(false);

    var result = objectCollection.OfType<StorageFile>().FirstOrDefault()
      ?? throw new StorageFileNotFoundException(handler.GetObjectDisplayPath(fileId));

    return result;
  }

  public static Task<StorageFile> GetFileInfoAsync(
      this IStorageObjectsHandler handler,
      string normalizedRelativeFilePath,
      CancellationToken cancellationToken = default)
  {
    var fileId = new StorageObjectId(normalizedRelativeFilePath);

    return handler.GetFileInfoAsync(fileId, cancellationToken);
  }

  public static Task<StorageFile> GetFileInfoAsync(
      this IStorageObjectsHandler handler,
      StorageObjectId directoryId,
      string fileName,
      CancellationToken cancellationToken = default)
  {
    // Joins directoryId.RelativePath and fileName: "a/b" with "c.bak" gives "a/b/c.bak", and the
    // root "" with "c.bak" gives "c.bak". The NativeId of directoryId is not carried into the
    // lookup.
    var fileRelativePath = StorageObjectId.BuildNormalizedRelativePath(directoryId.RelativePath, fileName);

    return GetFileInfoAsync(handler, fileRelativePath, cancellationToken);
  }

  /// <summary>
  /// Directory counterpart of the file lookup: returns the first StorageDirectory for the id,
  /// otherwise throws StorageDirectoryNotFoundException.
  /// </summary>
  public static async Task<StorageDirectory> GetDirectoryInfoAsync(
      this IStorageObjectsHandler handler,
      StorageObjectId directoryId,
      CancellationToken cancellationToken = default)
  {
    var objectCollection = await handler.GetObjectInfoAsync(
        directoryId,
        StorageObjectTypeEnum.Directory,
        cancellationToken).ConfigureAwait(false);

    var result = objectCollection.OfType<StorageDirectory>().FirstOrDefault()
      ?? throw new StorageDirectoryNotFoundException(handler.GetObjectDisplayPath(directoryId));

    return result;
  }

  public static Task<StorageDirectory> GetDirectoryInfoAsync(
      this IStorageObjectsHandler handler,
      string normalizedRelativeDirectoryPath,
      CancellationToken cancellationToken = default)
  {
    var directoryId = new StorageObjectId(normalizedRelativeDirectoryPath);

    return handler.GetDirectoryInfoAsync(directoryId, cancellationToken);
  }

  public static Task<StorageDirectory> GetDirectoryInfoAsync(
      this IStorageObjectsHandler handler,
      StorageObjectId directoryId,
      string directoryName,
      CancellationToken cancellationToken = default)
  {
    // Resolves a child directory by name under directoryId, joining the paths the same way as the
    // file-by-name lookup.
    var directoryRelativePath = StorageObjectId.BuildNormalizedRelativePath(directoryId.RelativePath, directoryName);

    return handler.GetDirectoryInfoAsync(directoryRelativePath, cancellationToken);
  }

  /// <summary>
  /// Creates the path one segment at a time, starting from the root, and each call uses the
  /// previous result's ObjectId as its parent. For example, "a/b" creates "a" under the root, then
  /// "b" under "a"; the last directory created is returned.
  /// </summary>
  public static async Task<StorageDirectory> CreateDirectoryAsync(
      this IStorageObjectsHandler handler,
      string normalizedRelativeDirectoryPath,
      CancellationToken cancellationToken = default)
  {
    var directorySegments = normalizedRelativeDirectoryPath.Split(StorageObjectId.DirectorySeparatorChar);
    var result = await handler.GetDirectoryInfoAsync(StorageObjectId.RootDirectory, cancellationToken).ConfigureAwait(false);

    foreach (var directoryName in directorySegments)
    {
      result = await handler.CreateDirectoryAsync(result.ObjectId, directoryName, cancellationToken).ConfigureAwait(false);
    }

    return result;
  }
}
