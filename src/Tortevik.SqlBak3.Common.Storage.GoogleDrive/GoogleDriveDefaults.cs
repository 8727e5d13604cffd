/*
 * Google Drive defaults: a download thread count of 4 bounded by 1 and 32, with checksum
 * validation on; no upload thread settings are defined.
 */
namespace Tortevik.SqlBak3.Common.Storage.GoogleDrive
{
    public static class GoogleDriveDefaults
    {
        #region Properties

        public const int DownloadThreadsCount = 4;

        public const int MinDownloadThreadsCount = 1;

        public const int MaxDownloadThreadsCount = 32;

        public const bool ValidateFileChecksum = true;

        #endregion
    }
}
