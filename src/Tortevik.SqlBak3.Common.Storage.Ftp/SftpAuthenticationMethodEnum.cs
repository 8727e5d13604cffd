/*
 * SFTP authentication choices, each with a short value and a serialized name held in
 * SftpAuthenticationMethodEnumDefs.
 */
namespace Tortevik.SqlBak3.Common.Storage.Ftp
{
    [Tortevik.Utils.EnumName(SftpAuthenticationMethodEnumDefs.EnumName)]
    public enum SftpAuthenticationMethodEnum : short
    {
        [System.Runtime.Serialization.EnumMember(Value = SftpAuthenticationMethodEnumDefs.None_EnumMember)]
        None = 0,

        [System.Runtime.Serialization.EnumMember(Value = SftpAuthenticationMethodEnumDefs.Password_EnumMember)]
        Password = 1,

        /// <summary>
        /// PublicKey is 4, not 2, so the values are not consecutive; code must not range-check or
        /// loop over them as 0 to 2.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = SftpAuthenticationMethodEnumDefs.PublicKey_AnumMember)]
        PublicKey = 4
    }

    public static class SftpAuthenticationMethodEnumDefs
    {
        public const string EnumName = "SFTPAM";

        public const string None_EnumMember = "none";

        public const string Password_EnumMember = "password";

        /// <summary>
        /// The PublicKey member refers to this constant by the name PublicKey_AnumMember; its
        /// serialized name is public_key.
        /// </summary>
        public const string PublicKey_AnumMember = "public_key";
    }
}
