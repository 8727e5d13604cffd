/*
 * Wraps the DotNetZip library to build flat zip archives from open files, to extract one entry
 * into a stream, and to list an archive's entries. Each operation opens its own ZipFile through
 * InitZipFileAsync, which applies the password and temp folder and, when given a path, loads an
 * existing archive on a worker thread. The blocking library calls run inside Task.Run. Their
 * progress events set the library's Cancel flag from the token and pass rising whole-number
 * percentages to an async callback, which is waited on synchronously. After each blocking call the
 * token is checked again, so a cancelled operation ends in OperationCanceledException.
 */
using Ionic.Zip;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Archive.Common;
using Tortevik.Utils;
using Tortevik.SqlBak3.Common.Archive.DotNetZip;
using Microsoft.Extensions.Logging;
using System.Text;

namespace Tortevik.SqlBak3.App.Archive.DotNetZip;

public sealed class DotNetZipArchiveHandler(ILogger<DotNetZipArchiveHandler> logger) : AbstractArchiveHandler(logger)
{
    /// <summary>
    /// An empty path gives a new archive to be written; a non-empty path loads an existing one,
    /// with FullScan off so the library reads the archive's central directory instead of scanning
    /// every local header.
    /// </summary>
    private static async Task<ZipFile> InitZipFileAsync(
        string archiveFilePath,
        IArchiveOperationParams operationParams,
        CancellationToken cancellationToken)
    {
        var result = new ZipFile(string.Empty, Encoding.UTF8)
        {
            TempFileFolder = operationParams.WorkingFolder
        };

        if (operationParams.Password is not null)
        {
            result.Password = operationParams.Password;
        }

        if (!string.IsNullOrEmpty(archiveFilePath))
        {
            await Task.Run(() =>
                {
                    // The read is stopped through the library's Cancel flag. The handler is
                    // removed in finally, so the returned ZipFile keeps no link to this token.
                    void OnReadProgress(object? sender, ReadProgressEventArgs e) => e.Cancel = cancellationToken.IsCancellationRequested;
                    result.ReadProgress += OnReadProgress;
                    result.FullScan = false;
                    try
                    {
                        result.Initialize(archiveFilePath);
                    }
                    finally
                    {
                        result.ReadProgress -= OnReadProgress;
                    }
                    // A read that was stopped through Cancel still ends here as an
                    // OperationCanceledException.
                    cancellationToken.ThrowIfCancellationRequested();
                }, cancellationToken)
                .ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>
    /// DateTime.MinValue marks a missing timestamp. A missing modified time falls back to
    /// LastModified, while a missing created or accessed time becomes null.
    /// </summary>
    private static IArchiveEntry ToArchiveEntry(ZipEntry zipEntry) =>
        new ArchiveEntry
        {
            Name = zipEntry.FileName,
            Attributes = zipEntry.Attributes,
            ModifiedAt = zipEntry.ModifiedTime == DateTime.MinValue
                ? zipEntry.LastModified.ToUTC()
                : zipEntry.ModifiedTime.ToUTC(),
            CreatedAt = zipEntry.CreationTime == DateTime.MinValue ? null : zipEntry.CreationTime.ToUTC(),
            AccessedAt = zipEntry.AccessedTime == DateTime.MinValue ? null : zipEntry.AccessedTime.ToUTC(),
            Size = zipEntry.UncompressedSize,
            CompressedSize = zipEntry.CompressedSize,
            IsEncrypted = zipEntry.UsesEncryption
        };

    /// <summary>
    /// Any existing file at the target path is deleted first. Every stream is added by its Name
    /// path at the archive root. The result lists the main file and then any split segments.
    /// </summary>
    protected override async Task<string[]> DoCreateFlatArchiveAsync(
        string archiveFullFilePath,
        FileStream[] files,
        ICompressionParams compressionParams,
        CancellationToken cancellationToken)
    {
        var zipCompressionParams = DotNetZipCompressionParams.Cast(compressionParams);

        if (File.Exists(archiveFullFilePath))
        {
            File.Delete(archiveFullFilePath);
        }

        using var zipFile = await InitZipFileAsync(string.Empty, zipCompressionParams, cancellationToken).ConfigureAwait(false);

        zipFile.CompressionLevel = zipCompressionParams.GetCompressionLevel();
        zipFile.CompressionMethod = zipCompressionParams.GetCompressionMethod();
        zipFile.Encryption = zipCompressionParams.GetEncryptionAlgorithm();
        // A null MaxVolumeSize becomes 0, which tells DotNetZip not to split the output.
        zipFile.MaxOutputSegmentSize64 = zipCompressionParams.MaxVolumeSize ?? 0;
        // Zip64 is always written, and entry names are always stored as UTF-8, whatever their size
        // or characters.
        zipFile.UseZip64WhenSaving = Zip64Option.Always;
        zipFile.AlternateEncoding = Encoding.UTF8;
        zipFile.AlternateEncodingUsage = ZipOption.Always;
        zipFile.EmitTimesInUnixFormatWhenSaving = zipCompressionParams.GetSaveUnixTimes();
        zipFile.EmitTimesInWindowsFormatWhenSaving = zipCompressionParams.GetSaveWindowsTimes();
        zipFile.ZipErrorAction = ZipErrorAction.Throw;

        var result = await Task.Run(() =>
        {
            long totalTransferred = 0;
            // The total is the sum of the stream lengths. It is 0 when there are no files, and the
            // percent then stays 0.
            var totalSize = files.Select(p => p.Length).DefaultIfEmpty(0).Sum();
            int lastPercent = -1;

            void OnSaveProgress(object? sender, SaveProgressEventArgs e)
            {
                e.Cancel = cancellationToken.IsCancellationRequested;
                if (!e.Cancel && e.CurrentEntry is not null)
                {
                    if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
                    {
                        // Each finished entry adds its uncompressed size to the running base, so
                        // the byte counts of the next entry pile on top of it.
                        totalTransferred += e.CurrentEntry.UncompressedSize;
                    }
                    if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
                    {
                        var compressionProgress = zipCompressionParams.CompressionProgress;
                        if (compressionProgress is not null)
                        {
                            // Example: files of 600 and 400 bytes give a total of 1000. With the
                            // first file done and 200 bytes of the second read, the percent is
                            // 800*100/1000 = 80. lastPercent starts at -1, so 0 is reported once,
                            // and after that only increases are sent.
                            long transferred = totalTransferred + e.BytesTransferred;
                            int percent = totalSize > 0 ? (int)((transferred * 100L) / totalSize) : 0;
                            if (percent > lastPercent)
                            {
                                // The async callback is waited on synchronously because this runs
                                // inside a library event on the worker thread.
                                compressionProgress(lastPercent = percent, cancellationToken).GetAwaiter().GetResult();
                            }
                        }
                    }
                }
            }
            zipFile.SaveProgress += OnSaveProgress;
            try
            {
                // Passing false and an empty directory flattens every file into the archive root,
                // without its folder path.
                zipFile.AddFiles(files.Select(p => p.Name), false, string.Empty);
                zipFile.Save(archiveFullFilePath);
                cancellationToken.ThrowIfCancellationRequested();
                // For a split save, lastSegment is the segment count N. The main path is followed
                // by .z01 up to .z(N-1); for example N=3 gives .zip, .z01 and .z02.
                int lastSegment = zipFile.MaxOutputSegmentSize64 > 0 ? zipFile.NumberOfSegmentsForMostRecentSave : 1; // DotNetZip gives 2 for an unsplit save
                return new[] { archiveFullFilePath }
                    .Concat(Enumerable.Range(1, lastSegment - 1).Select(i => Path.ChangeExtension(archiveFullFilePath, $".z{i:d2}")))
                    .ToArray();
            }
            finally
            {
                zipFile.SaveProgress -= OnSaveProgress;
            }
        }, cancellationToken).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Finds the first entry whose FileName exactly equals archiveEntry.Name, and throws
    /// DevException if there is none. A progressOverride takes the place of
    /// extractionParams.ExtractionProgress.
    /// </summary>
    protected override async Task DoExtractFileAsync(
        string archiveFullFilePath,
        IExtractionParams extractionParams,
        Func<int, CancellationToken, Task>? progressOverride,
        IArchiveEntry archiveEntry,
        Stream outputStream,
        CancellationToken cancellationToken)
    {
        using var zipFile = await InitZipFileAsync(archiveFullFilePath, extractionParams, cancellationToken).ConfigureAwait(false);
        var zipEntry = zipFile.Entries.Where(p => p.FileName == archiveEntry.Name).FirstOrDefault()
            ?? throw new DevException($"Archive entry not found: \"{archiveEntry.Name}\".");

        await Task.Run(() =>
        {
            long entrySize = archiveEntry.Size;
            int lastPercent = -1;
            void OnExtractProgress(object? sender, ExtractProgressEventArgs e)
            {
                e.Cancel = cancellationToken.IsCancellationRequested;
                if (!e.Cancel
                    && e.CurrentEntry is not null
                    && e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
                {
                    var extractionProgress = progressOverride ?? extractionParams.ExtractionProgress;
                    if (extractionProgress is not null)
                    {
                        // The percent is measured against the caller's archiveEntry.Size, not the
                        // size stored in the zip; for example 500 of 2000 bytes written gives 25.
                        int percent = entrySize > 0 ? (int)((e.BytesTransferred * 100L) / entrySize) : 0;
                        if (percent > lastPercent)
                        {
                            extractionProgress(lastPercent = percent, cancellationToken).GetAwaiter().GetResult();
                        }
                    }
                }
            }
            zipFile.ExtractProgress += OnExtractProgress;
            try
            {
                // A non-null password is passed per entry, even though InitZipFileAsync already
                // set it on the archive.
                if (extractionParams.Password is not null)
                {
                    zipEntry.ExtractWithPassword(outputStream, extractionParams.Password);
                }
                else
                {
                    zipEntry.Extract(outputStream);
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                zipFile.ExtractProgress -= OnExtractProgress;
            }
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads only the entry metadata through ToArchiveEntry; no entry data is extracted.
    /// </summary>
    protected override async Task<IArchiveEntry[]> DoGetArchiveEntriesAsync(
        string archiveFullFilePath,
        IArchiveOperationParams operationParams,
        CancellationToken cancellationToken)
    {
        using var zipFile = await InitZipFileAsync(archiveFullFilePath, operationParams, cancellationToken).ConfigureAwait(false);
        var result = zipFile.Entries.Select(ToArchiveEntry).ToArray();
        cancellationToken.ThrowIfCancellationRequested();
        return result;
    }

    /// <summary>
    /// Always ".zip", whatever the compression settings.
    /// </summary>
    protected override string DoGetArchiveFileExtension(ICompressionParams _) => ".zip";
}
