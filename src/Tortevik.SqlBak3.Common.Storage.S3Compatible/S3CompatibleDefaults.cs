/*
 * Defaults for S3-compatible storage: preset type Custom, the same storage class, encryption and
 * signature choices as AmazonS3Defaults, request option flags, and upload and download thread
 * counts of 4 bounded by 1 and 32.
 */
using Tortevik.SqlBak3.Common.Storage.AmazonS3;

namespace Tortevik.SqlBak3.Common.Storage.S3Compatible
{
    public static class S3CompatibleDefaults
    {
        #region Properties

        public const S3CompatiblePresetTypeEnum PresetType = S3CompatiblePresetTypeEnum.Custom;

        public const AmazonS3StorageClassEnum StorageClass = AmazonS3StorageClassEnum.Standard;

        public const AmazonS3ServerSideEncryptionMethodEnum ServerSideEncryptionMethod = AmazonS3ServerSideEncryptionMethodEnum.None;

        public const AmazonS3SignatureVersionEnum SignatureVersion = AmazonS3SignatureVersionEnum.Version4;

        /// <summary>
        /// These are plain bool defaults for the settings that IS3CompatiblePresetSettings exposes
        /// as nullable UseUrlEncoding, UseAdditionalChecksum and DisableUploadPayloadSigning.
        /// </summary>
        public const bool UseUrlEncoding = true;

        public const bool UseMultipartUpload = true;

        public const bool UseAdditionalChecksum = false;

        public const bool DisableUploadPayloadSigning = false;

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
