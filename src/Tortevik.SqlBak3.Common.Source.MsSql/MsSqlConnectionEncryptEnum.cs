/*
 * Lists the encryption modes for an MsSql connection: mandatory, optional and strict. Mandatory is
 * at zero, so an unset value reads as Mandatory.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Source.MsSql.MsSqlConnectionEncryptEnumDefs;

namespace Tortevik.SqlBak3.Common.Source.MsSql;

[EnumName(EnumName)]
public enum MsSqlConnectionEncryptEnum : short
{
    [EnumMember(Value = Mandatory_EnumMember)]
    Mandatory = 0,
    
    [EnumMember(Value = Optional_EnumMember)]
    Optional = 1,
    
    [EnumMember(Value = Strict_EnumMember)]
    Strict = 2
}

public static class MsSqlConnectionEncryptEnumDefs
{
    /// <summary>
    /// The type name and member strings stay const so the attributes can use them.
    /// </summary>
    public const string EnumName = "MSSQLCE";
    
    public const string Mandatory_EnumMember = "mandatory";
    public const string Optional_EnumMember = "optional";
    public const string Strict_EnumMember = "strict";
}
