/*
 * FTP connection security modes (no SSL, implicit or explicit) with short values 0 to 2 and
 * lowercase serialized names from FtpSslModeEnumDefs.
 */
namespace Tortevik.SqlBak3.Common.Storage.Ftp
{
    [Tortevik.Utils.EnumName(FtpSslModeEnumDefs.EnumName)]
    public enum FtpSslModeEnum : short
    {
        /// <summary>
        /// None is 0, so an unset value of this enum means no SSL.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = FtpSslModeEnumDefs.None_EnumMember)]
        None = 0,

        [System.Runtime.Serialization.EnumMember(Value = FtpSslModeEnumDefs.Implicit_EnumMember)]
        Implicit = 1,

        [System.Runtime.Serialization.EnumMember(Value = FtpSslModeEnumDefs.Explicit_EnumMember)]
        Explicit = 2
    }

    public static class FtpSslModeEnumDefs
    {
        public const string EnumName = "FTPSM";

        public const string None_EnumMember = "none";

        public const string Implicit_EnumMember = "implicit";

        public const string Explicit_EnumMember = "explicit";
    }
}
