/*
 * Helpers that turn local file-system paths into the '/'-separated form used by StorageObjectId
 * and compare names against paths.
 */
using Tortevik.SqlBak3.Common.Storage;
using System.IO;

namespace Tortevik.SqlBak3.App.Storage.Common;

public static class StorageUtils
{
  public const StorageObjectTypeEnum StorageObjectTypeAny = StorageObjectTypeEnum.File | StorageObjectTypeEnum.Directory;

  private static string NormalizePath(string path)
  {
    var pathSegments = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    var result = string.Join(StorageObjectId.DirectorySeparatorChar, pathSegments);

    return result;
  }

  public static string NormalizeLocalRelativePath(string path)
  {
    // A fully qualified path such as "/a/b" loses its leading separators and becomes "a/b". A path
    // that is still rooted afterwards, such as a Windows drive path, throws ArgumentException.
    if (Path.IsPathFullyQualified(path))
    {
      path = path.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    if (Path.IsPathRooted(path))
    {
      throw new ArgumentException(StorageStrings.ERROR_NotRelativePath, nameof(path));
    }

    var result = NormalizePath(path);

    return result;
  }

  /// <summary>
  /// True for null, for an empty string, or for a string made only of separators.
  /// </summary>
  public static bool IsPathNullOrEmpty(string path) => string.IsNullOrEmpty(path?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

  /// <summary>
  /// Case-insensitive match after unifying separators and dropping trailing '/'.
  /// </summary>
  public static bool IsNameEqualsPath(string name, string path) => string.Equals(
    NormalizePath(name).TrimEnd(StorageObjectId.DirectorySeparatorChar),
    NormalizePath(path).TrimEnd(StorageObjectId.DirectorySeparatorChar),
    StringComparison.InvariantCultureIgnoreCase);
}
