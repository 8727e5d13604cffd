/*
 * Constant copies of the text in the enum's EnumName and EnumMember attributes; the two must be
 * kept equal by hand.
 */
using Tortevik.Utils;

namespace Tortevik.TemporaryObjects
{
    public static class TemporaryObjectTypeEnumDefs
    {
        public const string EnumName             = "TOT";

        public const string File_EnumMember      = "file";
        public const string Directory_EnumMember = "dir";
        public const string BackupFile_EnumMember = "bak_file";
    }
}
