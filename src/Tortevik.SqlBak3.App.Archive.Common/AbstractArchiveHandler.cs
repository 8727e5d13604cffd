/*
 * Provides the format-independent part of archive handling, while subclasses list entries, name
 * the extension, write one entry into a stream and build a flat archive from open files. Public
 * methods resolve full paths and hold a read-shared handle on the archive while they work. Every
 * extraction goes through ExtractFilesInternalAsync, which turns each entry's progress into an
 * overall percent and deletes the files it created if any entry fails. ExtractFileInternalAsync
 * opens each output file, may re-read the entry by name, hands off the copy and restores
 * attributes and times. Output paths built from entry names are checked to stay inside the output
 * folder.
 */
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.Utils;
using Tortevik.SqlBak3.Common.Archive;

// ReSharper disable once CheckNamespace
namespace Tortevik.SqlBak3.App.Archive.Common;

public abstract class AbstractArchiveHandler : IArchiveHandler
{
	/// <summary>
	/// Lists the entries of the archive at the given full path; the public methods call it
	/// directly, so it runs under a handle they already hold.
	/// </summary>
	protected abstract Task<IArchiveEntry[]> DoGetArchiveEntriesAsync(string archiveFullFilePath, IArchiveOperationParams operationParams, CancellationToken cancellationToken);

	/// <summary>
	/// May return the extension with or without a leading dot; GetArchiveFileExtension adds the dot
	/// when it is missing.
	/// </summary>
	protected abstract string DoGetArchiveFileExtension(ICompressionParams compressionParams);

	/// <summary>
	/// Writes the content of one file entry to outputStream, which the caller opens and disposes;
	/// progressOverride receives that entry's percent done.
	/// </summary>
	protected abstract Task DoExtractFileAsync(string archiveFullFilePath, IExtractionParams extractionParams,
		Func<int, CancellationToken, Task>? progressOverride,
		IArchiveEntry archiveEntry, Stream outputStream, CancellationToken cancellationToken);

	/// <summary>
	/// Receives files that are already open for read and are neither directories nor devices, and
	/// returns the paths of the archive files it created.
	/// </summary>
	protected abstract Task<string[]> DoCreateFlatArchiveAsync(string archiveFullFilePath, FileStream[] files, ICompressionParams compressionParams, CancellationToken cancellationToken);

	protected AbstractArchiveHandler(ILogger logger)
	{
		Logger = logger;
	}


	public ILogger Logger { get; }


	public virtual async Task<IArchiveEntry[]> GetArchiveEntriesAsync(string archiveFilePath, IArchiveOperationParams operationParams, CancellationToken cancellationToken = default)
	{
		var archiveFullFilePath = Path.GetFullPath(archiveFilePath);
		// The handle is opened only so a missing archive fails early and other processes cannot
		// open it for writing while entries are read; it is not passed on.
		using (new FileStream(archiveFullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			return await DoGetArchiveEntriesAsync(archiveFullFilePath, operationParams, cancellationToken).ConfigureAwait(false);
		}
	}

	public virtual string GetArchiveFileExtension(ICompressionParams compressionParams)
	{
		var extension = DoGetArchiveFileExtension(compressionParams);
		// Example: "zip" becomes ".zip", while ".zip" is kept as it is.
		if (!extension.StartsWith('.'))
		{
			extension = "." + extension;
		}
		return extension;
	}

	public virtual async Task<string[]> ExtractFilesAsync(string archiveFilePath, IExtractionParams extractionParams, EntryExtractionParams[] entriesToExtract, CancellationToken cancellationToken = default)
	{
		var archiveFullFilePath = Path.GetFullPath(archiveFilePath);
		using (new FileStream(archiveFullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			// reloadEntries is true, so each caller-supplied entry is looked up again by name and
			// must match in size before it is extracted.
			return await ExtractFilesInternalAsync(archiveFullFilePath, extractionParams, entriesToExtract, reloadEntries: true, cancellationToken).ConfigureAwait(false);
		}
	}

	public virtual Task<string[]> ExtractFilesAsync(string archiveFilePath, IExtractionParams extractionParams, IArchiveEntry[] archiveEntries, string outputFolder, CancellationToken cancellationToken = default)
	{
		// ToArray runs eagerly, so a name that escapes the folder throws before any file is
		// extracted.
		var entriesToExtract = archiveEntries.Select(p => new EntryExtractionParams { ArchiveEntry = p, OutputFilePath = GetEntryOutputFilePath(outputFolder, p.Name) }).ToArray();
		return ExtractFilesAsync(archiveFilePath, extractionParams, entriesToExtract, cancellationToken);
	}

	public virtual async Task<string[]> ExtractAllFilesAsync(string archiveFilePath, IExtractionParams extractionParams, string outputFolder, CancellationToken cancellationToken = default)
	{
		var archiveFullFilePath = Path.GetFullPath(archiveFilePath);
		using (new FileStream(archiveFullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			// Entries are listed once under the held handle, so the internal call does not reload
			// them; directories and devices are filtered out first.
			var archiveEntries = await DoGetArchiveEntriesAsync(archiveFullFilePath, extractionParams, cancellationToken).ConfigureAwait(false);
			var entriesToExtract = archiveEntries.Where(p => p.IsFile).Select(p => new EntryExtractionParams
			{
				ArchiveEntry = p,
				OutputFilePath = GetEntryOutputFilePath(outputFolder, p.Name)
			}).ToArray();
			return await ExtractFilesInternalAsync(archiveFullFilePath, extractionParams, entriesToExtract, reloadEntries: false, cancellationToken).ConfigureAwait(false);
		}
	}

	private static string GetEntryOutputFilePath(string outputFolder, string entryName)
	{
		// Rejects names that resolve to the folder itself or to a place outside it. Example:
		// folder "out" with entry "..\x.bak" gives the relative path "..\x.bak" and throws, while
		// "sub\x.bak" passes. A rooted entry name replaces the folder in Path.Combine and throws
		// when it lands outside the folder.
		var outputFilePath = Path.Combine(outputFolder, entryName);
		// GetFullPath rejects an empty string, so an empty folder is resolved as the current
		// directory, which matches the relative path Path.Combine returns.
		var folderFullPath = Path.GetFullPath(string.IsNullOrEmpty(outputFolder) ? "." : outputFolder);
		var relativePath = Path.GetRelativePath(folderFullPath, Path.GetFullPath(outputFilePath));
		if (relativePath == "." || relativePath == ".." || Path.IsPathRooted(relativePath)
		    || relativePath.StartsWith(".." + Path.DirectorySeparatorChar) || relativePath.StartsWith(".." + Path.AltDirectorySeparatorChar))
		{
			throw new DevException($@"Archive entry path is outside of the output folder: ""{entryName}"".");
		}
		return outputFilePath;
	}

	public virtual async Task ExtractFileAsync(string archiveFilePath, IExtractionParams extractionParams, IArchiveEntry archiveEntry, string outputFilePath, CancellationToken cancellationToken = default)
	{
		var entryToExtract = new EntryExtractionParams
		{
			ArchiveEntry = archiveEntry,
			OutputFilePath = outputFilePath
		};
		await ExtractFilesAsync(archiveFilePath, extractionParams, EnumerableExtension.Enumerate(new[] { entryToExtract }).ToArray(), cancellationToken).ConfigureAwait(false);
	}

	private async Task<string[]> ExtractFilesInternalAsync(string archiveFilePath, IExtractionParams extractionParams, EntryExtractionParams[] entriesToExtract, bool reloadEntries, CancellationToken cancellationToken)
	{
		var outputFilePaths = new List<string>();
		var createdFilePaths = new List<string>();
		try
		{
			// The sum of all entry sizes is the progress denominator; skipped entries count too,
			// because totalTransferred also advances past them.
			var totalSize = entriesToExtract.Select(p => p.ArchiveEntry.Size).DefaultIfEmpty().Sum();
			long totalTransferred = 0;
			// Starting at -1 lets the first 0% report through.
			var lastPercent = -1;
			IArchiveEntry? currentEntry = null;

			// Converts the current entry's percent into an overall percent. Example: with entries
			// of 100 and 300 bytes and the second at 50%, the result is (100 + 150) * 100 / 400 =
			// 62. Only strictly increasing values reach the caller's callback, and nothing is
			// reported after cancellation or when no callback is set.
			async Task ExtractionProgressOverride(int entityPercent, CancellationToken cancellationToken)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}
				if (currentEntry == null)
				{
					return;
				}
				var extractionProgress = extractionParams.ExtractionProgress;
				if (extractionProgress == null)
				{
					return;
				}
				var entityTransferred = currentEntry.Size * entityPercent / 100;
				var percent = totalSize > 0 ? (int)((totalTransferred + entityTransferred) * 100 / totalSize) : 0;
				if (percent <= lastPercent)
				{
					return;
				}
				await extractionProgress(lastPercent = percent, cancellationToken).ConfigureAwait(false);
			}

			foreach (var entryToExtract in entriesToExtract)
			{
				currentEntry = entryToExtract.ArchiveEntry;
				var outputFilePath = entryToExtract.OutputFilePath;
				// Existence is checked before extraction, so a file that was already there is
				// returned but never counted as created.
				var skipped = extractionParams.ExtractExistingFileAction == ExtractExistingFileActionEnum.SkipAction && File.Exists(outputFilePath);
				await ExtractFileInternalAsync(archiveFilePath, extractionParams, ExtractionProgressOverride, currentEntry, outputFilePath, reloadEntries, cancellationToken).ConfigureAwait(false);
				// Under Skip, an existing file is still listed as output; under any other action,
				// every processed entry's path is listed.
				if (extractionParams.ExtractExistingFileAction != ExtractExistingFileActionEnum.SkipAction || File.Exists(outputFilePath))
				{
					outputFilePaths.Add(outputFilePath);
					if (!skipped)
					{
						createdFilePaths.Add(outputFilePath);
					}
				}
				totalTransferred += currentEntry.Size;
			}
			return outputFilePaths.ToArray();
		}
		catch
		{
			// Deletes only files this call wrote, overwritten ones included; the failing entry was
			// not added to the list. Delete errors are swallowed so that the original exception is
			// rethrown.
			foreach (var outputFilePath in createdFilePaths)
			{
				try
				{
					if (File.Exists(outputFilePath))
					{
						File.Delete(outputFilePath);
					}
				}
				catch
				{
					// ignored
				}
			}
			throw;
		}
	}

	private async Task ExtractFileInternalAsync(string archiveFilePath, IExtractionParams extractionParams,
		Func<int, CancellationToken, Task>? progressOverride,
		IArchiveEntry archiveEntry, string outputFilePath, bool reloadEntry, CancellationToken cancellationToken)
	{
		// Override creates or truncates the file; any other action uses CreateNew, which throws if
		// the file already exists.
		var fileMode = extractionParams.ExtractExistingFileAction == ExtractExistingFileActionEnum.OverrideAction ? FileMode.Create : FileMode.CreateNew;
		if (File.Exists(outputFilePath) && extractionParams.ExtractExistingFileAction == ExtractExistingFileActionEnum.SkipAction)
		{
			return;
		}

		{
			// Set only after the output stream has opened, so a failed open, such as CreateNew
			// hitting an existing file, never deletes that file.
			var deleteOutputFile = false;
			try
			{
				using (var outputStream = new FileStream(outputFilePath, fileMode, FileAccess.Write, FileShare.None))
				{
					try
					{
						// archive stream can be reopened, so we need to reinitialize archive entry
						// we can not read from the stream, because it places lock on the archive file
						// that does not allow to archive file get fully loaded from the cloud if file is not fully downloaded
						if (reloadEntry)
						{
							var allEntries = await DoGetArchiveEntriesAsync(archiveFilePath, extractionParams, cancellationToken).ConfigureAwait(false);
							// Matches on the exact name; a size that differs from the caller's
							// entry throws instead of extracting.
							var reloadedEntry = allEntries.Where(p => p.Name == archiveEntry.Name).FirstOrDefault()
							                    ?? throw new DevException($@"Archive entry not found: ""{archiveEntry.Name}"".");
							if (reloadedEntry.Size != archiveEntry.Size)
							{
								throw new DevException($"Unexpected archive entry size. \nExpected: {archiveEntry.Size:d} bytes. \nActual: {reloadedEntry.Size:d} bytes.");
							}
							archiveEntry = reloadedEntry;
						}

						// Checked after the reload, so the attributes of the freshly listed entry
						// decide.
						if (!archiveEntry.IsFile)
						{
							throw new NotImplementedException("Only file extraction supported.");
						}

						await DoExtractFileAsync(archiveFilePath, extractionParams,
							progressOverride,
							archiveEntry, outputStream, cancellationToken).ConfigureAwait(false);

						// Applied through the still-open handle after the content is written; null
						// timestamps are left as the file system set them.
						if (extractionParams.RestoreAttributes)
						{
							File.SetAttributes(outputStream.SafeFileHandle, archiveEntry.Attributes);
						}
						if (extractionParams.RestoreTimes)
						{
							if (archiveEntry.ModifiedAt.HasValue)
							{
								File.SetLastWriteTimeUtc(outputStream.SafeFileHandle, archiveEntry.ModifiedAt.Value);
							}
							if (archiveEntry.CreatedAt.HasValue)
							{
								File.SetCreationTimeUtc(outputStream.SafeFileHandle, archiveEntry.CreatedAt.Value);
							}
							if (archiveEntry.AccessedAt.HasValue)
							{
								File.SetLastAccessTimeUtc(outputStream.SafeFileHandle, archiveEntry.AccessedAt.Value);
							}
						}
					}
					catch
					{
						deleteOutputFile = true;
						throw;
					}
				}
			}
			catch
			{
				if (deleteOutputFile)
				{
					try
					{
						if (File.Exists(outputFilePath))
						{
							File.Delete(outputFilePath);
						}
					}
					catch
					{
						// ignored
					}
				}

				throw;
			}
		}
	}

	public virtual async Task<string[]> CreateFlatArchiveAsync(string archiveFilePath, string[] filePaths, ICompressionParams compressionParams, CancellationToken cancellationToken = default)
	{
		// Names are compared by file name only and ignore case, so "a\db.bak" and "b\DB.BAK"
		// collide.
		if (!filePaths.Any()) throw new DevException($"Empty file list.");
		var duplicateFileNames = filePaths.Select(p => Path.GetFileName(p)).GroupBy(p => p, StringComparer.OrdinalIgnoreCase).Where(p => p.Count() > 1).Select(p => p.Key).ToArray();
		if (duplicateFileNames.Length > 0) throw new DevException($@"Duplicate file name: ""{duplicateFileNames[0]}"".");

		var files = new List<FileStream>(filePaths.Length);
		try
		{
			foreach (var filePath in filePaths)
			{
				// All files are opened up front and stay read-shared until the archive is built;
				// if an open or a check fails, the finally block disposes those already opened.
				var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				files.Add(file);
				// The check runs on the opened handle, so it applies to the same file that is
				// passed on.
				if (File.GetAttributes(file.SafeFileHandle).HasFlag(FileAttributes.Directory) || File.GetAttributes(file.SafeFileHandle).HasFlag(FileAttributes.Device))
				{
					throw new DevException("Adding to archive is only supported for files.");
				}
			}
			var archiveFullFilePath = Path.GetFullPath(archiveFilePath);
			return await DoCreateFlatArchiveAsync(archiveFullFilePath, files.ToArray(), compressionParams, cancellationToken).ConfigureAwait(false);
		}
		finally
		{
			foreach (var file in files)
			{
				file.Dispose();
			}
		}
	}
}
