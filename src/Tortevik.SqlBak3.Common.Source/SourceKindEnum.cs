/*
 * Names the broad kinds of source, with only DBMS besides Unknown. Each kind links through
 * EnumLink to a SourceObjectKindEnum member: Unknown to Unknown and DBMS to Database.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Source.SourceKindEnumDefs;

namespace Tortevik.SqlBak3.Common.Source;

[EnumName(EnumName)]
public enum SourceKindEnum : short
{
    [EnumMember(Value = Unknown_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Unknown)]
    Unknown = 0,
    
    [EnumMember(Value = Dbms_EnumMember)]
    [EnumLink(typeof(SourceObjectKindEnum), SourceObjectKindEnum.Database)]
    DBMS = 1
}

public static class SourceKindEnumDefs
{
    public const string EnumName = "SRCK";

    public const string Unknown_EnumMember = "unknown";
    public const string Dbms_EnumMember = "dbms";
}
