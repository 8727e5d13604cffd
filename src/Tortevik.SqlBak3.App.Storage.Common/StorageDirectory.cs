/*
 * Storage entry for a directory: a StorageObject fixed to the Directory type, built from an
 * existing id or from a relative path with an optional native id, which StorageObjectId validates.
 */
using Tortevik.SqlBak3.Common.Storage;
using System.Diagnostics.CodeAnalysis;

namespace Tortevik.SqlBak3.App.Storage.Common;

public class StorageDirectory : StorageObject
{
  [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "<Pending>")]
  public StorageDirectory(StorageObjectId objectId)
    : base(objectId, StorageObjectTypeEnum.Directory)
  { }

  public StorageDirectory(string relativePath, string? id = null)
    : this(new StorageObjectId(relativePath, id))
  { }

  public StorageDirectory(string relativePath)
    : this(new StorageObjectId(relativePath))
  { }
}
