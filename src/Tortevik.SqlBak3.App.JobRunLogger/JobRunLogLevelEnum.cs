/*
 * Defines four job-run log levels, stored as short and ordered by severity from Debug (1) to Error
 * (4); serialized names come from the constants below.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.JobRunLogger;

[EnumName(JobRunLogLevelEnumDefs.EnumName)]
public enum JobRunLogLevelEnum : short
{
    [EnumMember(Value = JobRunLogLevelEnumDefs.Debug_EnumMember)]
    Debug = 1,
    /// <summary>
    /// Member name Info serializes as "information".
    /// </summary>
    [EnumMember(Value = JobRunLogLevelEnumDefs.Information_EnumMember)]
    Info = 2,
    [EnumMember(Value = JobRunLogLevelEnumDefs.Warning_EnumMember)]
    Warning = 3,
    [EnumMember(Value = JobRunLogLevelEnumDefs.Error_EnumMember)]
    Error = 4,
}

public static class JobRunLogLevelEnumDefs
{
    public const string EnumName = "JRLL";

    public const string Debug_EnumMember = "debug";
    public const string Information_EnumMember = "information";
    public const string Warning_EnumMember = "warning";
    public const string Error_EnumMember = "error";
}
