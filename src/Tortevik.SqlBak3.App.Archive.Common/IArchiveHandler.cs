// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

/// <summary>
/// The contract for format-specific archive handlers: list entries, extract chosen or all files,
/// create a flat archive and report the file extension.
/// </summary>
public interface IArchiveHandler
{
	Task<IArchiveEntry[]> GetArchiveEntriesAsync(string archiveFilePath, IArchiveOperationParams operationParams, CancellationToken cancellationToken = default);

	/// <summary>
	/// In AbstractArchiveHandler, this returns the paths of the extracted files, including files
	/// that already existed and were skipped.
	/// </summary>
	Task<string[]> ExtractFilesAsync(string archiveFilePath, IExtractionParams extractionParams, EntryExtractionParams[] entriesToExtract, CancellationToken cancellationToken = default);

	Task<string[]> ExtractFilesAsync(string archiveFilePath, IExtractionParams extractionParams, IArchiveEntry[] entriesToExtract, string outputFolde, CancellationToken cancellationToken = default);

	/// <summary>
	/// In AbstractArchiveHandler, this extracts only file entries, each under its own name inside
	/// outputFolder.
	/// </summary>
	Task<string[]> ExtractAllFilesAsync(string archiveFilePath, IExtractionParams extractionParams, string outputFolder, CancellationToken cancellationToken = default);

	Task ExtractFileAsync(string archiveFilePath, IExtractionParams extractionParams, IArchiveEntry archiveEntry, string outputFilePath, CancellationToken cancellationToken = default);

	/// <summary>
	/// In AbstractArchiveHandler, the list must not be empty and file names must be unique ignoring
	/// case, since only names are kept.
	/// </summary>
	Task<string[]> CreateFlatArchiveAsync(string archiveFilePath, string[] filePaths, ICompressionParams compressionParams, CancellationToken cancellationToken = default);

	string GetArchiveFileExtension(ICompressionParams compressionParams);
}
