/*
 * Storage entry for a file: a StorageObject fixed to the File type that also carries a length,
 * which only the constructors and derived classes can set.
 */
using Tortevik.SqlBak3.Common.Storage;
using System.Diagnostics.CodeAnalysis;

namespace Tortevik.SqlBak3.App.Storage.Common;

public class StorageFile : StorageObject
{
  /// <summary>
  /// Sentinel value -1; IsUnknownLength tests for it, so check it before treating Length as a real
  /// size.
  /// </summary>
  public const long UNKNOWN_LENGTH = -1;

  protected long _length;

  [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "<Pending>")]
  public StorageFile(StorageObjectId objectId, long length)
    : base(objectId, StorageObjectTypeEnum.File)
  {
    _length = length;
  }

  public StorageFile(string relativePath, string? id, long length)
    : this(new StorageObjectId(relativePath, id), length)
  { }

  public StorageFile(string relativePath, long length)
    : this(relativePath, null, length)
  { }

  public long Length => _length;

  public bool IsUnknownLength => _length == UNKNOWN_LENGTH;
}
