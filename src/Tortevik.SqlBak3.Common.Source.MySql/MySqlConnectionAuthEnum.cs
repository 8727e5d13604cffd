/*
 * Two ways of supplying MySQL connection credentials, each with a short value and a serialized
 * name taken from a constant in MySqlConnectionAuthEnumDefs.
 */
namespace Tortevik.SqlBak3.Common.Source.MySql
{
    /// <summary>
    /// The EnumName attribute reads its text from the Defs constant, so the attribute and
    /// MySqlConnectionAuthEnumDefs.EnumName cannot drift apart.
    /// </summary>
    [Tortevik.Utils.EnumName(MySqlConnectionAuthEnumDefs.EnumName)]
    public enum MySqlConnectionAuthEnum : short
    {
        [System.Runtime.Serialization.EnumMember(Value = MySqlConnectionAuthEnumDefs.TemporaryFile_EnumMember)]
        TemporaryFile = 0,

        [System.Runtime.Serialization.EnumMember(Value = MySqlConnectionAuthEnumDefs.LoginPath_EnumMember)]
        LoginPath = 1
    }

    public static class MySqlConnectionAuthEnumDefs
    {
        public const string EnumName = "MySQLCA";

        public const string TemporaryFile_EnumMember = "tmp_file";

        public const string LoginPath_EnumMember = "login_path";
    }
}
