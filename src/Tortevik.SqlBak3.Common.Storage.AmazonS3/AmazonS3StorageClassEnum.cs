/*
 * S3 storage classes selectable for stored objects, with short values 0 to 3 and snake_case
 * serialized names kept in AmazonS3StorageClassEnumDefs.
 */
namespace Tortevik.SqlBak3.Common.Storage.AmazonS3
{
    [Tortevik.Utils.EnumName(AmazonS3StorageClassEnumDefs.EnumName)]
    public enum AmazonS3StorageClassEnum : short
    {
        /// <summary>
        /// Standard is 0, the default of the enum type, and it is also the class chosen by
        /// AmazonS3Defaults and S3CompatibleDefaults.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = AmazonS3StorageClassEnumDefs.Standard_EnumMember)]
        Standard = 0,

        [System.Runtime.Serialization.EnumMember(Value = AmazonS3StorageClassEnumDefs.StandardInfrequentAccess_EnumMember)]
        StandardInfrequentAccess = 1,

        [System.Runtime.Serialization.EnumMember(Value = AmazonS3StorageClassEnumDefs.ReducedRedundancy_EnumMember)]
        ReducedRedundancy = 2,

        [System.Runtime.Serialization.EnumMember(Value = AmazonS3StorageClassEnumDefs.OneZoneInfrequentAccess_EnumMember)]
        OneZoneInfrequentAccess = 3
    }

    /// <summary>
    /// The attributes above refer to these constants for their serialized names, so editing a
    /// string here changes the name that attribute exposes for that member.
    /// </summary>
    public static class AmazonS3StorageClassEnumDefs
    {
        public const string EnumName = "S3SC";

        public const string Standard_EnumMember = "standard";
        
        public const string StandardInfrequentAccess_EnumMember = "standard_ia";
        
        public const string ReducedRedundancy_EnumMember = "reduced_redundancy";
        
        public const string OneZoneInfrequentAccess_EnumMember = "onezone_ia";
    }
}
