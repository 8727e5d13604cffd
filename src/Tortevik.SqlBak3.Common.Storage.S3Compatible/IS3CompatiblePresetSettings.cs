/*
 * Read-only description of what one S3-compatible service preset supports: endpoint information,
 * feature flags, and the allowed signature versions, encryption methods and storage classes,
 * reusing the Amazon S3 enums.
 */
using System.Collections.Generic;
using Tortevik.SqlBak3.Common.Storage.AmazonS3;

namespace Tortevik.SqlBak3.Common.Storage.S3Compatible
{
    public interface IS3CompatiblePresetSettings
    {
        #region Properties

        ServiceUrlInifo? ServiceUrl { get; }

        IReadOnlyDictionary<string, ServiceUrlInifo> KnownServiceUrls { get; }

        bool MultipartUploadSupported { get; }

        bool AuthenticationRegionSupported { get; }

        /// <summary>
        /// These three flags are nullable, unlike the two plain bool support flags above, so a
        /// preset can leave them without a value.
        /// </summary>
        bool? UseUrlEncoding { get; }

        bool? UseAdditionalChecksum { get; }

        bool? DisableUploadPayloadSigning { get; }

        IEnumerable<AmazonS3SignatureVersionEnum> SupportedSignatureVersions { get; }

        IEnumerable<AmazonS3ServerSideEncryptionMethodEnum> SupportedServerSideEncryptionMethods { get; }

        IEnumerable<AmazonS3StorageClassEnum> SupportedStorageClasses { get; }

        #endregion
    }
}
