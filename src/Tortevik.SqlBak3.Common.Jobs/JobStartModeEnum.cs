/*
 * Names the ways a job run can start: from the command line, by schedule, manually or by another
 * job. Unknown is the zero default. The short type name and serialized member strings are kept as
 * constants for the attributes.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Jobs.JobStartModeEnumDefs;

namespace Tortevik.SqlBak3.Common.Jobs;

[EnumName(EnumName)]
public enum JobStartModeEnum : short
{
    [EnumMember(Value = Unknown_EnumMember)]
    Unknown = 0,
    
    [EnumMember(Value = FromCommandLine_EnumMember)]
    FromCommandLine = 1,
    
    [EnumMember(Value = BySchedule_EnumMember)]
    BySchedule = 2,
    
    [EnumMember(Value = Manual_EnumMember)]
    Manual = 3,
    
    [EnumMember(Value = ByAnotherJob_EnumMember)]
    ByAnotherJob = 4
}

public static class JobStartModeEnumDefs
{
    public const string EnumName = "JSM";
    
    public const string Unknown_EnumMember = "unknown";
    public const string FromCommandLine_EnumMember = "from_command_line";
    public const string BySchedule_EnumMember = "by_schedule";
    public const string Manual_EnumMember = "manual";
    public const string ByAnotherJob_EnumMember = "by_another_job";
}
