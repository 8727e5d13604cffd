/*
 * Names the kinds of object inside a source, with only Database besides Unknown. Both members give
 * Display Order 0 and take their names from EnumStrings resources through nameof keys. EnumMember
 * sets the serialized strings from the Defs constants.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Source.SourceObjectKindEnumDefs;

namespace Tortevik.SqlBak3.Common.Source;

[EnumName(EnumName)]
public enum SourceObjectKindEnum : short
{
    [EnumMember(Value = Unknown_EnumMember)]
    [Display(Name = nameof(EnumStrings.SourceObjectKind_Unknown_Name), ShortName = nameof(EnumStrings.SourceObjectKind_Unknown_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    Unknown = 0,
    
    [EnumMember(Value = Database_EnumMember)]
    [Display(Name = nameof(EnumStrings.SourceObjectKind_Database_Name), ShortName = nameof(EnumStrings.SourceObjectKind_Database_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    Database = 1
}

public static class SourceObjectKindEnumDefs
{
    public const string EnumName = "SRCOK";

    public const string Unknown_EnumMember = "unknown";
    public const string Database_EnumMember = "database";
}
