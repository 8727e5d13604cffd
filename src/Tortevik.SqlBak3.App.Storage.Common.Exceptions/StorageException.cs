/*
 * Defines the storage exception hierarchy, and every class declared here derives from
 * StorageException. Callers can catch that one base type and still tell missing or existing
 * objects, bad names, denied access, size or checksum mismatches and unexpected failures apart.
 * Each exception keeps an optional inner exception with the cause. Some build their messages from
 * localized format strings in static factories.
 */
namespace Tortevik.SqlBak3.App.Storage.Common.Exceptions;

public class StorageException : Exception
{
  public StorageException(string message, Exception? innerException = null) : base(message, innerException)
  { }
}

public class StorageObjectNotFoundException : StorageException
{
  public StorageObjectNotFoundException(string message, Exception? innerException = null) : base(message, innerException)
  { }
}

public class StorageObjectAlreadyExistsException : StorageException
{
  public StorageObjectAlreadyExistsException(string message, Exception? innerException = null) : base(message, innerException)
  { }
}

public class StorageInvalidObjectNameException : StorageException
{
  public StorageInvalidObjectNameException(string message, Exception? innerException = null) : base(message, innerException)
  { }
}

/// <summary>
/// Derives from the invalid-object-name type, so a handler that catches that type also catches bad
/// file names.
/// </summary>
public class StorageInvalidFileNameException : StorageInvalidObjectNameException
{
  public StorageInvalidFileNameException(string fileName, Exception? innerException = null)
    : base(string.Format(StorageStrings.ERROR_InvalidFileName1, fileName), innerException)
  { }
}

public class StorageSecurityException : StorageException
{
  public StorageSecurityException(string message, Exception? innerException = null) : base(message, innerException)
  { }

  public static StorageSecurityException PathAccessDenied(string path, Exception? innerException = null)
    => new(string.Format(StorageStrings.ERROR_ObjectAccessDenied1, path), innerException);
}

public class StorageUnexpectedException : StorageException
{
  /// <summary>
  /// Wraps a non-storage error in the generic unexpected-error message;
  /// FolderObjectsHandler.RunAsync uses it this way.
  /// </summary>
  public StorageUnexpectedException(Exception? innerException) : base(StorageStrings.ERROR_Unexpected, innerException)
  { }

  public StorageUnexpectedException(string message, Exception? innerException = null) : base(message, innerException)
  { }
}

public class StorageObjectSizeException : StorageException
{
  public StorageObjectSizeException(string message, Exception? innerException = null) : base(message, innerException)
  { }

  /// <summary>
  /// The format receives localSize and then remoteSize, so 100 and 120 fill the first and second
  /// placeholders in that order.
  /// </summary>
  public static StorageObjectSizeException LocalFileSizeNotMatch(long localSize, long remoteSize)
    => new(string.Format(StorageStrings.ERROR_FileSizeNotMatch2, localSize, remoteSize));
}

public class StorageObjectChecksumException : StorageException
{
  public StorageObjectChecksumException(string message, Exception? innerException = null) : base(message, innerException)
  { }

  /// <summary>
  /// The format receives expectedChecksum first and calculatedChecksum second, the reverse of the
  /// parameter order.
  /// </summary>
  public static StorageObjectChecksumException LocalFileChecksumNotMatch(string calculatedChecksum, string expectedChecksum)
    => new(string.Format(StorageStrings.ERROR_FileChecksumNotMatch2, expectedChecksum, calculatedChecksum));
}
