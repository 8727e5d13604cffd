/*
 * Distinguishes personal from business OneDrive accounts, each with a short value and a serialized
 * name. OneDrivePersonalDefaults and OneDriveBusinessDefaults are defined as separate classes.
 */
namespace Tortevik.SqlBak3.Common.Storage.OneDrive
{
    [Tortevik.Utils.EnumName(OneDriveTypeEnumDefs.EnumName)]
    public enum OneDriveTypeEnum : short
    {
        /// <summary>
        /// Personal is 0, so an unset value of this enum reads as Personal.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = OneDriveTypeEnumDefs.Personal_EnumMember)]
        Personal = 0,

        [System.Runtime.Serialization.EnumMember(Value = OneDriveTypeEnumDefs.Business_EnumMember)]
        Business = 1
    }

    public static class OneDriveTypeEnumDefs
    {
        public const string EnumName = "ODT";

        public const string Personal_EnumMember = "personal";

        public const string Business_EnumMember = "business";
    }
}
