/*
 * Named presets for S3-compatible services, Custom plus three providers, with short values 0 to 3
 * and serialized names from S3CompatiblePresetTypeEnumDefs.
 */
namespace Tortevik.SqlBak3.Common.Storage.S3Compatible
{
    [Tortevik.Utils.EnumName(S3CompatiblePresetTypeEnumDefs.EnumName)]
    public enum S3CompatiblePresetTypeEnum : short
    {
        /// <summary>
        /// Custom is 0, so it is both the enum's default and S3CompatibleDefaults.PresetType; an
        /// unset preset type therefore means Custom.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = S3CompatiblePresetTypeEnumDefs.Custom_EnumMember)]
        Custom = 0,

        [System.Runtime.Serialization.EnumMember(Value = S3CompatiblePresetTypeEnumDefs.GoogleCloud_EnumMember)]
        GoogleCloud = 1,

        [System.Runtime.Serialization.EnumMember(Value = S3CompatiblePresetTypeEnumDefs.Wasabi_EnumMember)]
        Wasabi = 2,

        /// <summary>
        /// The trailing comma after the last member is legal C#, and it lets a new member be
        /// appended without editing this line.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = S3CompatiblePresetTypeEnumDefs.Aruba_EnumMember)]
        Aruba = 3,
    }

    public static class S3CompatiblePresetTypeEnumDefs
    {
        public const string EnumName = "S3CPT";

        public const string Custom_EnumMember = "custom";

        public const string GoogleCloud_EnumMember = "google_cloud";

        public const string Wasabi_EnumMember = "wasabi";

        public const string Aruba_EnumMember = "aruba";
    }
}
