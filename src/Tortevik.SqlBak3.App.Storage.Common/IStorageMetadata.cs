/*
 * Storage capacity figures: total and free size may be null, but the maximum file size always has
 * a value.
 */
namespace Tortevik.SqlBak3.App.Storage.Common;

public interface IStorageMetadata
{
    // Properties

    long? TotalSize { get; }

    long? FreeSize { get; }

    long MaxFileSize { get; }
}
