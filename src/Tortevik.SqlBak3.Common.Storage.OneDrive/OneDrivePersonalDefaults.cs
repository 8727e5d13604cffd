/*
 * OneDrive Personal defaults: download thread count 4, allowed from 1 to 32, with checksum
 * validation on; upload thread settings are absent.
 */
namespace Tortevik.SqlBak3.Common.Storage.OneDrive
{
    public static class OneDrivePersonalDefaults
    {
        #region Properties

        public const int DownloadThreadsCount = 4;

        public const int MinDownloadThreadsCount = 1;

        public const int MaxDownloadThreadsCount = 32;

        public const bool ValidateFileChecksum = true;

        #endregion
    }
}
