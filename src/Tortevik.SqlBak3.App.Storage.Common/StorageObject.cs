/*
 * Abstract base for storage entries, holding an immutable id and type. Name is the last path
 * segment of the id, so the root's name is empty.
 */
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Storage.Common;

public abstract class StorageObject
{
  protected StorageObject(StorageObjectId objectId, StorageObjectTypeEnum objectType)
  {
    ObjectId = objectId;
    ObjectType = objectType;
  }

  public StorageObjectTypeEnum ObjectType { get; }

  public StorageObjectId ObjectId { get; }

  public virtual string Name => StorageObjectId.GetObjectName(ObjectId);
}
