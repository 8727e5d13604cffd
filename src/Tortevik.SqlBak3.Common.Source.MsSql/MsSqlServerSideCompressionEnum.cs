/*
 * Three-way compression choice for SQL Server backups with short underlying values. Each member's
 * serialized name is a lowercase string kept as a constant in MsSqlServerSideCompressionEnumDefs,
 * so the attributes and other code share one string.
 */
namespace Tortevik.SqlBak3.Common.Source.MsSql
{
    [Tortevik.Utils.EnumName("MSSQLSSC")]
    public enum MsSqlServerSideCompressionEnum : short
    {
        [System.Runtime.Serialization.EnumMember(Value = MsSqlServerSideCompressionEnumDefs.Default_EnumMember)]
        ServerDefault = 0,

        [System.Runtime.Serialization.EnumMember(Value = MsSqlServerSideCompressionEnumDefs.Enabled_EnumMember)]
        Enabled = 1,

        /// <summary>
        /// Disabled is -1 rather than 2, which keeps ServerDefault at 0, the default value of the
        /// enum type.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = MsSqlServerSideCompressionEnumDefs.Disabled_EnumMember)]
        Disabled = -1
    }

    public static class MsSqlServerSideCompressionEnumDefs
    {
        public const string EnumName = "MSSQLSSC";

        public const string Default_EnumMember = "default";

        public const string Enabled_EnumMember = "enabled";

        public const string Disabled_EnumMember = "disabled";
    }
}
