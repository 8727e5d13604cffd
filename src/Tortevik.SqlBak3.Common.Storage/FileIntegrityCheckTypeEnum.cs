/*
 * Flags enum for the checks applied to a stored file: size, checksum or both. Display names are
 * looked up as keys in the EnumStrings resources.
 */
using Tortevik.SqlBak3.Common.Resource;
using System;
using System.ComponentModel.DataAnnotations;

namespace Tortevik.SqlBak3.Common.Storage
{
    [Flags]
    [Tortevik.Utils.EnumName("FICT")]
    public enum FileIntegrityCheckTypeEnum : short
    {
        None = 0,

        /// <summary>
        /// DisplayAttribute.GetName resolves this Name through the EnumStrings resource type, so
        /// the key must exist there.
        /// </summary>
        [Display(ResourceType = typeof(EnumStrings), Name = "FileIntegrityCheckType_BySize_Name")]
        [System.Runtime.Serialization.EnumMember(Value = FileIntegrityCheckTypeEnumDefs.BySize_EnumMember)]
        Size = 1,

        [Display(ResourceType = typeof(EnumStrings), Name = "FileIntegrityCheckType_ByChecksum_Name")]
        [System.Runtime.Serialization.EnumMember(Value = FileIntegrityCheckTypeEnumDefs.ByChecksum_EnumMember)]
        Checksum = 2,

        /// <summary>
        /// All is 3, which is Size (1) OR Checksum (2), so a test such as (value &amp; Checksum) !=
        /// 0 is true for both Checksum and All.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = FileIntegrityCheckTypeEnumDefs.All_EnumMember)]
        All = Size | Checksum
    }

    public static class FileIntegrityCheckTypeEnumDefs
    {
        public const string EnumName = "FICT";

        public const string BySize_EnumMember = "by_size";

        public const string ByChecksum_EnumMember = "by_checksum";

        public const string All_EnumMember = "all";
    }
}
