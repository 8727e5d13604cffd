/*
 * Enumerates the database source types MsSql, MySql and PgSql, with Unknown at zero. Each member
 * links through EnumLink to its SourceKindEnum group: Unknown to Unknown, and the three engines to
 * DBMS. Each also carries an EnumMember string and Display metadata, with names from EnumStrings
 * resources and Order running 0 to 3 in declaration order.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Source.SourceTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Source;

[EnumName(EnumName)]
public enum SourceTypeEnum : short
{
    [EnumMember(Value = Unknown_EnumMember)]
    [EnumLink(typeof(SourceKindEnum), SourceKindEnum.Unknown)]
    [Display(Name = nameof(EnumStrings.SourceType_Unknown_Name), ShortName = nameof(EnumStrings.SourceType_Unknown_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    Unknown = 0,
    
    /// <summary>
    /// These three engine members are the SourceTypeEnum values linked from EventHandlerTypeEnum
    /// and MaintenanceHandlerTypeEnum. They are also the ones linked from every
    /// SourceObjectTypeEnum member except Unknown.
    /// </summary>
    [EnumMember(Value = MsSql_EnumMember)]
    [EnumLink(typeof(SourceKindEnum), SourceKindEnum.DBMS)]
    [Display(Name = nameof(EnumStrings.SourceType_MSSQL_Name), ShortName = nameof(EnumStrings.SourceType_MSSQL_ShortName), ResourceType = typeof(EnumStrings), Order = 1)]
    MsSql = 1,
    
    [EnumMember(Value = MySql_EnumMember)]
    [EnumLink(typeof(SourceKindEnum), SourceKindEnum.DBMS)]
    [Display(Name = nameof(EnumStrings.SourceType_MySQL_Name), ShortName = nameof(EnumStrings.SourceType_MySQL_ShortName), ResourceType = typeof(EnumStrings), Order = 2)]
    MySql = 2,

    [EnumMember(Value = PgSql_EnumMember)]
    [EnumLink(typeof(SourceKindEnum), SourceKindEnum.DBMS)]
    [Display(Name = nameof(EnumStrings.SourceType_PgSQL_Name), ShortName = nameof(EnumStrings.SourceType_PgSQL_ShortName), ResourceType = typeof(EnumStrings), Order = 3)]
    PgSql = 3
}

public static class SourceTypeEnumDefs
{
    public const string EnumName = "SRCT";

    public const string Unknown_EnumMember = "unknown";
    public const string MsSql_EnumMember = "mssql";
    public const string MySql_EnumMember = "mysql";
    public const string PgSql_EnumMember = "pgsql";
}
