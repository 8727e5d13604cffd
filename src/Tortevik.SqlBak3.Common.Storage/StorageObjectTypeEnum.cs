/*
 * Flags enum for filtering storage entries by kind. Directory is 1, File is 2, and Any is their
 * combination 3, so HasFlag(File) is true for both File and Any. No member has the value 0.
 */
using System;

namespace Tortevik.SqlBak3.Common.Storage
{
    [Flags]
    [Tortevik.Utils.EnumName(StorageObjectTypeEnumDefs.EnumName)]
    public enum StorageObjectTypeEnum : short
    {
        [System.Runtime.Serialization.EnumMember(Value = StorageObjectTypeEnumDefs.Directory_EnumMember)]
        Directory = 1,

        [System.Runtime.Serialization.EnumMember(Value = StorageObjectTypeEnumDefs.File_EnumMember)]
        File = 2,

        Any = Directory | File
    }

    public static class StorageObjectTypeEnumDefs
    {
        public const string EnumName = "STROT";

        public const string Directory_EnumMember = "dir";

        public const string File_EnumMember = "file";
    }
}
