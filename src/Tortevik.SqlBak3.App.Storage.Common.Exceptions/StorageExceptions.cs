/*
 * Exception types for storage failures. Each one formats the offending path, name or sizes into a
 * template from StorageStrings and passes that message, with an optional inner exception, to its
 * base type. The directory and file variants share the already-exists and not-found bases, so one
 * catch block on either base handles both kinds. Messages are built in static helpers because a
 * constructor's base call cannot use instance members.
 */
namespace Tortevik.SqlBak3.App.Storage.Common.Exceptions;

/// <summary>
/// The message is a fixed template with no arguments. Any underlying cause travels only as the
/// inner exception.
/// </summary>
public class StorageConnectionException : StorageException
{
    // Constructors

    public StorageConnectionException(Exception? innerException = null) : base(StorageStrings.ERROR_ConnectionFailed, innerException)
    {
    }
}

public class StorageDirectoryAlreadyExistsException : StorageObjectAlreadyExistsException
{
    /// <summary>
    /// This helper must be static so it can run inside the base constructor call. string.Format
    /// throws a FormatException if the template refers to any index beyond 0.
    /// </summary>
    private static string GetMessage(string path) => string.Format(StorageStrings.ERROR_DirectoryAlreadyExists1, path);

    // Constructors

    public StorageDirectoryAlreadyExistsException(string path, Exception? innerException = null) : base(GetMessage(path), innerException)
    {
    }
}

public class StorageDirectoryNotFoundException : StorageObjectNotFoundException
{
    private static string GetMessage(string path) => string.Format(StorageStrings.ERROR_DirectoryNotFound1, path);

    // Constructors

    public StorageDirectoryNotFoundException(string path, Exception? innerException = null) : base(GetMessage(path), innerException)
    {
    }
}

public class StorageFileAlreadyExistsException : StorageObjectAlreadyExistsException
{
    private static string GetMessage(string path) => string.Format(StorageStrings.ERROR_FileAlreadyExists1, path);

    // Constructors

    public StorageFileAlreadyExistsException(string path, Exception? innerException = null) : base(GetMessage(path), innerException)
    {
    }
}

public class StorageFileNotFoundException : StorageObjectNotFoundException
{
    private static string GetMessage(string path) => string.Format(StorageStrings.ERROR_FileNotFound1, path);

    // Constructors

    public StorageFileNotFoundException(string path, Exception? innerException = null) : base(GetMessage(path), innerException)
    {
    }
}

public class StorageInvalidDirectoryNameException : StorageInvalidObjectNameException
{
    /// <summary>
    /// The formatted value is the bare directory name, not a full path.
    /// </summary>
    private static string GetMessage(string directoryName) => string.Format(StorageStrings.ERROR_InvalidDirectoryName1, directoryName);

    // Constructors

    public StorageInvalidDirectoryNameException(string directoryName, Exception? innerException = null) : base(GetMessage(directoryName), innerException)
    {
    }
}

public class StorageInvalidPathException : StorageException
{
    /// <summary>
    /// This type derives directly from StorageException, not from one of the object-specific bases.
    /// </summary>
    private static string GetMessage(string path) => string.Format(StorageStrings.ERROR_InvalidPath1, path);

    // Constructors

    public StorageInvalidPathException(string path, Exception? innerException = null) : base(GetMessage(path), innerException)
    {
    }
}

public class StorageNotEnoughSpaceException : StorageException
{
    /// <summary>
    /// The values fill placeholders 0 and 1 in that order. For example, required 500 and available
    /// 120 produce a message containing 500 first and 120 second.
    /// </summary>
    private static string GetMessage(long requiredSpace, long availSpace) =>
        string.Format(StorageStrings.ERROR_NotEnoughSpace2, requiredSpace, availSpace);

    // Constructors

    public StorageNotEnoughSpaceException(long requiredSpace, long availSpace, Exception? innerException = null) :
        base(GetMessage(requiredSpace, availSpace), innerException)
    {
    }
}
