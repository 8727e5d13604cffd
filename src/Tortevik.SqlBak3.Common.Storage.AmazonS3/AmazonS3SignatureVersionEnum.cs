/*
 * Request signing versions for S3. Version4 is 0, so it is both the enum's default value and the
 * value AmazonS3Defaults.SignatureVersion picks.
 */
namespace Tortevik.SqlBak3.Common.Storage.AmazonS3
{
    [Tortevik.Utils.EnumName(AmazonS3SignatureVersionEnumDefs.EnumName)]
    public enum AmazonS3SignatureVersionEnum : short
    {
        [System.Runtime.Serialization.EnumMember(Value = AmazonS3SignatureVersionEnumDefs.Version4_EnumMember)]
        Version4 = 0,

        [System.Runtime.Serialization.EnumMember(Value = AmazonS3SignatureVersionEnumDefs.Version2_EnumMember)]
        Version2 = 1
    }

    public static class AmazonS3SignatureVersionEnumDefs
    {
        public const string EnumName = "S3SV";

        /// <summary>
        /// These names are uppercase V4 and V2, unlike the lowercase names of the other enums here.
        /// </summary>
        public const string Version4_EnumMember = "V4";

        public const string Version2_EnumMember = "V2";
    }
}
