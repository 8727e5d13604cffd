namespace Tortevik.SqlBak3.App.Storage.Common;

/// <summary>
/// A file ready to be uploaded into a storage directory. The source stream belongs to the caller and stays open.
/// </summary>
public class FileUploadInfo : IDisposable
{
  public FileUploadInfo(Stream sourceStream, StorageDirectory? directory, string fileName)
  {
    SourceStream = sourceStream;
    Directory = directory;
    FileName = fileName;
  }

  public Stream SourceStream { get; }

  public StorageDirectory? Directory { get; }

  public string FileName { get; }

  /// <summary>
  /// Only suppresses finalization and leaves SourceStream open; derived types can override Dispose
  /// to release what they add.
  /// </summary>
  public virtual void Dispose() => GC.SuppressFinalize(this);
}
