/*
 * Grades the outcome of running a source script as success, warning or error. The numbers rise
 * with severity, and Success at zero is the value of an unset field.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Source.SourceScriptExecuteResultEnumDefs;

namespace Tortevik.SqlBak3.Common.Source;

/// <summary>
/// SourceScriptExecuteResultEnum Enum
/// </summary>
[EnumName(EnumName)]
public enum SourceScriptExecuteResultEnum : short
{
    [EnumMember(Value = Success_EnumMember)]
    Success = 0,
    
    [EnumMember(Value = Warning_EnumMember)]
    Warning = 1,
    
    [EnumMember(Value = Error_EnumMember)]
    Error = 2
}

public static class SourceScriptExecuteResultEnumDefs
{
    public const string EnumName = "SSER";
    
    public const string Success_EnumMember = "success";
    public const string Warning_EnumMember = "warning";
    public const string Error_EnumMember = "error";
}
