/*
 * Default values for Amazon S3 storage settings: storage class, server-side encryption, signature
 * version, transfer acceleration, checksum validation, and upload and download thread counts with
 * their bounds.
 */
namespace Tortevik.SqlBak3.Common.Storage.AmazonS3
{
    public static class AmazonS3Defaults
    {
        #region Properties

        public const AmazonS3StorageClassEnum StorageClass = AmazonS3StorageClassEnum.Standard;

        public const AmazonS3ServerSideEncryptionMethodEnum ServerSideEncryptionMethod = AmazonS3ServerSideEncryptionMethodEnum.None;

        public const AmazonS3SignatureVersionEnum SignatureVersion = AmazonS3SignatureVersionEnum.Version4;

        public const bool UseTransferAcceleration = false;

        /// <summary>
        /// The default of 4 lies inside the 1 to 32 range set by the Min and Max constants; keep it
        /// inside if a bound changes, and the same holds for the download counts.
        /// </summary>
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
