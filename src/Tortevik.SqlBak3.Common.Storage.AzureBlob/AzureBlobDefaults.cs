/*
 * Azure Blob transfer defaults: upload and download thread counts default to 4 within bounds of 1
 * and 32, and file checksum validation is on.
 */
namespace Tortevik.SqlBak3.Common.Storage.AzureBlob
{
    public static class AzureBlobDefaults
    {
        #region Properties

        public const int UploadThreadsCount = 4;

        public const int MinUploadThreadsCount = 1;

        public const int MaxUploadThreadsCount = 32;

        public const int DownloadThreadsCount = 4;

        public const int MinDownloadThreadsCount = 1;

        public const int MaxDownloadThreadsCount = 32;

        public const bool ValidateFileChecksum = true;

        #endregion
    }
}
