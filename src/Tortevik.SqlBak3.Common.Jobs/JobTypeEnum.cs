/*
 * Enumerates the job types backup, restore and maintenance, stored as short with Unknown at zero.
 * The serialized names are constants in JobTypeEnumDefs so that the EnumMember attributes can
 * refer to them.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Jobs.JobTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Jobs;

[EnumName(EnumName)]
public enum JobTypeEnum : short
{
    [EnumMember(Value = Unknown_EnumMember)]
    Unknown = 0,
    
    [EnumMember(Value = Backup_EnumMember)]
    Backup = 1,
    
    [EnumMember(Value = Restore_EnumMember)]
    Restore = 2,
    
    [EnumMember(Value = Maintenance_EnumMember)]
    Maintenance = 3
}

public static class JobTypeEnumDefs
{
    public const string EnumName = "JT";
    
    public const string Unknown_EnumMember = "unknown";
    public const string Backup_EnumMember = "backup";
    public const string Restore_EnumMember = "restore";
    public const string Maintenance_EnumMember = "maintenance";
}
