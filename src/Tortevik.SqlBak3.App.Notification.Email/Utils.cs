using System.IO.Compression;
using System.Net.Mail;
using System.Text.RegularExpressions;


namespace Tortevik.SqlBak3.App.Notification.Email
{
    internal static class Utils
    {
        private static readonly string[] AlreadyCompressedFileNamePatterns = new[]
        {
            // Already compressed file in most common archive and image formats
            @"\.(zip|7z|rar|gz|arc|arj|jpg|jpeg|png)$",

            // Zip split volume file, e.g. a.zip.001
            @"\.zip\.\d+$",

            // 7z split volume file, e.g. a.7z.001
            @"\.7z\.\d+$",

            // rar split volume file, e.g. a.z01
            @"\.z\d+$",
        };

        private static readonly (string fileNamePattern, long size)[] CompressionBySizeFileNamePatterns = new[]
        {
            // Microsoft Office open xml format uses zip archives internally and should have attachment size above 40K for compressing
            (fileNamePattern: @"\.xlsx$", size: 40L * 1024),
            (fileNamePattern: @"\.docx$", size: 40L * 1024),
            (fileNamePattern: @"\.pptx$", size: 40L * 1024),

            // Adobe PDF format is compressed and should have attachment size above 40K for compressing as well
            (fileNamePattern: @"\.pdf$", size: 40L * 1024),
        };

        /// <summary>
        /// A name matching a size pattern is compressed only when larger than its threshold: a 30K
        /// .pdf stays as is, a 50K .pdf is zipped. Names matching AlreadyCompressedFileNamePatterns
        /// are never compressed.
        /// </summary>
        private static bool CanBeCompressed(string attachmentName, long attachmentSize)
        {
            return !AlreadyCompressedFileNamePatterns.Where(p => Regex.IsMatch(attachmentName, p, RegexOptions.IgnoreCase)).Any()
                && !CompressionBySizeFileNamePatterns.Where(p => Regex.IsMatch(attachmentName, p.fileNamePattern, RegexOptions.IgnoreCase)).Where(p => p.size >= attachmentSize).Any();
        }

        /// <summary>
        /// Compress attachment into zip archive if it contains file extension which is not already compressed.
        /// </summary>
        /// <param name="attachment">Attachment.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public static async Task<Attachment> CompressIfNeededAsync(Attachment attachment, CancellationToken cancellationToken)
        {
            // Null means the original should be sent unchanged, including when zipping fails.
            Attachment resultAttachment = null;
            // A missing ContentDisposition compares unequal to false, so such attachments are
            // skipped along with inline ones.
            if (attachment.ContentDisposition?.Inline == false)
            {
                string attachmentName = attachment.ContentType?.Name ?? attachment.Name ?? attachment.ContentDisposition?.FileName;
                if (!string.IsNullOrWhiteSpace(attachmentName))
                {
                    Stream attachmentStream = attachment.ContentStream;
                    if (attachmentStream is not null && CanBeCompressed(attachmentName, attachmentStream.Length))
                    {
                        // Restored in finally so the original can still be read from the same
                        // point if it is sent instead.
                        long attachmentStreamPosition = attachmentStream.Position;
                        Stream archiveStream = new MemoryStream();
                        try
                        {
                            // The archive must be disposed before archiveStream is measured,
                            // because the zip index is only written on dispose; leaveOpen keeps
                            // archiveStream usable afterwards.
                            using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, leaveOpen: true))
                            {
                                ZipArchiveEntry entry = archive.CreateEntry(attachmentName, CompressionLevel.Optimal);
                                using Stream entryStream = entry.Open();
                                await attachmentStream.CopyToAsync(entryStream, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                                await entryStream.FlushAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            }

                            const int HEADER_AND_INDEX_LENGTH = 10240;
                            // The zip is kept only if it saves more than 10240 bytes: 100,000
                            // bytes zipping to 95,000 saves 5,000 and is discarded.
                            if (attachmentStream.Length - archiveStream.Length > HEADER_AND_INDEX_LENGTH) // Must have quite huge additional buffer as compression should include zip header and index as well
                            {
                                archiveStream.Position = 0L;
                                // archiveStream now belongs to the returned attachment and is
                                // disposed with it.
                                resultAttachment = new Attachment(archiveStream, attachmentName + ".zip", "application/zip");
                            }
                            else
                            {
                                archiveStream.Dispose();
                            }
                        }
                        catch
                        {
                            archiveStream.Dispose();
                        }
                        finally
                        {
                            attachmentStream.Position = attachmentStreamPosition;
                        }
                    }
                }
            }
            return resultAttachment;
        }
    }
}
