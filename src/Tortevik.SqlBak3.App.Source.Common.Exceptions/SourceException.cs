/*
 * Exceptions for source failures: one abstract base that callers can catch for all of them, and
 * three concrete kinds, for unexpected errors, failed connections and missing objects.
 */
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Source.Common.Exceptions;

/// <summary>
/// A source failed to do what it was asked.
/// </summary>
public abstract class SourceException(string message, Exception? innerException = null) : Exception(message, innerException);

public class SourceUnexpectedException(string message, Exception? innerException = null) : SourceException(message, innerException);

public class SourceConnectionException(string message, Exception? innerException = null) : SourceException(message, innerException);

/// <summary>
/// The message is built from the kind's enum name in lower case; for Database and "Sales" it reads:
/// The database "Sales" is not found.
/// </summary>
public class SourceObjectNotFoundException(string objectName, SourceObjectKindEnum objectKind)
    : SourceException($"The {objectKind.ToString().ToLowerInvariant()} \"{objectName}\" is not found.");
