/*
 * Declares the maintenance handler kinds, shell script and source script, each linked through
 * EnumLink to MsSql, MySql and PgSql. The Display attributes name resource properties on
 * EnumStrings, so names and short names are looked up from resources rather than written inline.
 * Using nameof keeps those references checked at compile time.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Maintenance.MaintenanceHandlerTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Maintenance;

[EnumName(EnumName)]
public enum MaintenanceHandlerTypeEnum : short
{
    [EnumMember(Value = Unknown_EnumMember)]
    [Display(Name = nameof(EnumStrings.MaintenanceHandlerType_Unknown_Name), ShortName = nameof(EnumStrings.MaintenanceHandlerType_Unknown_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    Unknown = 0,

    /// <summary>
    /// Unlike EventHandlerTypeEnum, these members carry no JobRunEventTypeEnum links, only the
    /// three source types.
    /// </summary>
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MySql)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.PgSql)]
    [EnumMember(Value = ShellScript_EnumMember)]
    [Display(Name = nameof(EnumStrings.MaintenanceHandlerType_ShellScript_Name), ShortName = nameof(EnumStrings.MaintenanceHandlerType_ShellScript_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    ShellScript = 1,

    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MsSql)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.MySql)]
    [EnumLink(typeof(SourceTypeEnum), SourceTypeEnum.PgSql)]
    [EnumMember(Value = SourceScript_EnumMember)]
    [Display(Name = nameof(EnumStrings.MaintenanceHandlerType_SourceScript_Name), ShortName = nameof(EnumStrings.MaintenanceHandlerType_SourceScript_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    SourceScript = 2
}

/// <summary>
/// The member strings match EventHandlerTypeEnum's, but the type name differs: MHT here, EHT there.
/// </summary>
public static class MaintenanceHandlerTypeEnumDefs
{
    public const string EnumName = "MHT";
    
    public const string Unknown_EnumMember = "unknown";
    public const string ShellScript_EnumMember = "shell_script";
    public const string SourceScript_EnumMember = "source_script";
}
