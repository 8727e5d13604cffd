/*
 * Classifies source objects by engine and role: system, custom or, for MsSql only, temporary. Each
 * member links through EnumLink to exactly one SourceObjectKindEnum member and one SourceTypeEnum
 * member, and every member except Unknown links to Database. Numbers are grouped by engine in
 * steps of ten: MsSql from 1, MySql from 11 and PgSql from 21.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Source.SourceObjectTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Source;

[EnumName(EnumName)]
public enum SourceObjectTypeEnum : short
{
    /// <summary>
    /// Unknown is the only member linked to the Unknown entry of both related enums.
    /// </summary>
    [EnumMember(Value = Unknown_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Unknown)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.Unknown)]
    Unknown = 0,
    
    [EnumMember(Value = MsSqlSystem_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Database)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
    MSSQL_System = 1,

    [EnumMember(Value = MsSqlCustom_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Database)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
    MSSQL_Custom = 2,

    /// <summary>
    /// MSSQL_Temporary (3) has no MySql or PgSql counterpart; those groups hold only System and
    /// Custom.
    /// </summary>
    [EnumMember(Value = MsSqlTemporary_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Database)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
    MSSQL_Temporary = 3,

    [EnumMember(Value = MySqlSystem_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Database)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MySql)]
    MySQL_System = 11,

    [EnumMember(Value = MySqlCustom_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Database)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MySql)]
    MySQL_Custom = 12,

    [EnumMember(Value = PgSqlSystem_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Database)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.PgSql)]
    PgSql_System = 21,

    [EnumMember(Value = PgSqlCustom_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Database)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.PgSql)]
    PgSql_Custom = 22
}

/// <summary>
/// Each member string joins the engine and the role in lower case, following the member name.
/// </summary>
public static class SourceObjectTypeEnumDefs
{
    public const string EnumName = "SRCOT";
    
    public const string Unknown_EnumMember = "unknown";
    public const string MsSqlSystem_EnumMember = "mssql_system";
    public const string MsSqlCustom_EnumMember = "mssql_custom";
    public const string MsSqlTemporary_EnumMember = "mssql_temporary";
    public const string MySqlSystem_EnumMember = "mysql_system";
    public const string MySqlCustom_EnumMember = "mysql_custom";
    public const string PgSqlSystem_EnumMember = "pgsql_system";
    public const string PgSqlCustom_EnumMember = "pgsql_custom";
}
