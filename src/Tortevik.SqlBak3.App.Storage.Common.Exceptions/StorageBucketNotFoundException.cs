/*
 * Not-found exception for a bucket; its message puts the bucket name into a format string from
 * StorageStrings, and any inner exception is passed through.
 */
namespace Tortevik.SqlBak3.App.Storage.Common.Exceptions;

public class StorageBucketNotFoundException : StorageObjectNotFoundException
{
  private static string GetMessage(string bucketName) => string.Format(StorageStrings.ERROR_BucketNotFound1, bucketName);

  public StorageBucketNotFoundException(string bucketName, Exception? innerException = null)
    : base(GetMessage(bucketName), innerException)
  { }
}
