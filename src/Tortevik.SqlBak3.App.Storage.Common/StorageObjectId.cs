/*
 * Immutable identifier of a storage object: a validated '/'-separated relative path plus an
 * optional native id, with equality based on both. Static helpers build, split and take apart such
 * paths.
 */
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using System.Text.RegularExpressions;

namespace Tortevik.SqlBak3.App.Storage.Common;

public readonly struct StorageObjectId
{
  public const char DirectorySeparatorChar = '/';

  /// <summary>
  /// Accepts zero or more non-empty segments, each ending in '/', then an optional final segment:
  /// "", "a", "a/b" and "a/b/" pass, while "/a" and "a//b" fail.
  /// </summary>
  private static readonly Regex _checkRegex = new($@"^([^\{DirectorySeparatorChar}]+\{DirectorySeparatorChar})*[^\{DirectorySeparatorChar}]*$", RegexOptions.Singleline);

  public static readonly StorageObjectId RootDirectory = new(string.Empty);

  public StorageObjectId(string relativePath, string? nativeId = null)
  {
    if (!IsValidNormalizedRelativePath(relativePath))
    {
      throw new StorageInvalidPathException(relativePath);
    }

    // Validation allows one trailing '/', and trimming it here makes "a/b/" and "a/b" produce
    // equal ids.
    RelativePath = relativePath.TrimEnd(DirectorySeparatorChar);
    NativeId = nativeId;
  }

  public string RelativePath { get; }

  public string? NativeId { get; }

  /// <summary>
  /// Trims trailing '/' from each part and drops empty parts before joining, so ("", "a/", "b")
  /// gives "a/b". The result is not validated.
  /// </summary>
  public static string BuildNormalizedRelativePath(params string[] paths) =>
    string.Join(DirectorySeparatorChar,
      paths.Select(p => p.TrimEnd(DirectorySeparatorChar)).Where(p => p != string.Empty));

  public static bool IsValidNormalizedRelativePath(string path) => _checkRegex.IsMatch(path);

  /// <summary>
  /// Both parts count, so the same path with different native ids is unequal.
  /// </summary>
  public override bool Equals(object? obj) => obj is StorageObjectId anId && RelativePath == anId.RelativePath && NativeId == anId.NativeId;

  public override int GetHashCode() => HashCode.Combine(RelativePath, NativeId);

  public override string ToString() => string.IsNullOrEmpty(NativeId) ? RelativePath : $"{RelativePath} (ID: {NativeId})";

  public static bool operator ==(StorageObjectId id1, StorageObjectId id2) => object.Equals(id1, id2);

  public static bool operator !=(StorageObjectId id1, StorageObjectId id2) => !object.Equals(id1, id2);

  /// <summary>
  /// Drops the last segment: "a/b/c" gives "a/b", while "c" and the root both give "", the root.
  /// </summary>
  public static StorageObjectId GetParentDirectory(string normalizedRelativePath)
  {
    var parentPath = BuildNormalizedRelativePath(normalizedRelativePath.Split(DirectorySeparatorChar).SkipLast(1).ToArray());
    var result = new StorageObjectId(parentPath);

    return result;
  }

  public static StorageObjectId GetParentDirectory(StorageObjectId objectId) => GetParentDirectory(objectId.RelativePath);

  public static string GetObjectName(string normalizedRelativePath) => normalizedRelativePath.Split(DirectorySeparatorChar).LastOrDefault() ?? string.Empty;

  public static string GetObjectName(StorageObjectId objectId) => GetObjectName(objectId.RelativePath);
}
