/*
 * Server-side encryption options for S3 uploads, each with a short value and a serialized name
 * held in AmazonS3ServerSideEncryptionMethodEnumDefs.
 */
namespace Tortevik.SqlBak3.Common.Storage.AmazonS3
{
    [Tortevik.Utils.EnumName(AmazonS3ServerSideEncryptionMethodEnumDefs.EnumName)]
    public enum AmazonS3ServerSideEncryptionMethodEnum : short
    {
        [System.Runtime.Serialization.EnumMember(Value = AmazonS3ServerSideEncryptionMethodEnumDefs.None_EnumMember)]
        None = 0,

        [System.Runtime.Serialization.EnumMember(Value = AmazonS3ServerSideEncryptionMethodEnumDefs.AES256_EnumMember)]
        AES256 = 1,

        [System.Runtime.Serialization.EnumMember(Value = AmazonS3ServerSideEncryptionMethodEnumDefs.AWSKMS_EnumMember)]
        AWSKMS = 2
    }

    public static class AmazonS3ServerSideEncryptionMethodEnumDefs
    {
        public const string EnumName = "S3SSEM";

        public const string None_EnumMember = "none";

        public const string AES256_EnumMember = "aes256";

        /// <summary>
        /// The serialized form aws:kms is spelled differently from the member name AWSKMS, so text
        /// must be matched against this EnumMember value, not the member name.
        /// </summary>
        public const string AWSKMS_EnumMember = "aws:kms";
    }
}
