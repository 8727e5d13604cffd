/*
 * Lists the points in a job run where events occur. Members are numbered inside bands of twenty, a
 * job band, a backup band and a restore band, whose limits are short constants beside the
 * serialized names. Each member's number is derived from those limits.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Jobs.JobRunEventTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Jobs;

[EnumName(EnumName)]
public enum JobRunEventTypeEnum : short
{
    /// <summary>
    /// AfterJobStarted is 0 and the enum has no Unknown member, so an unset field of this type
    /// reads as AfterJobStarted.
    /// </summary>
    [EnumMember(Value = AfterJobStarted_EnumMember)]
    AfterJobStarted = JobEventMin + 0,
    
    [EnumMember(Value = BeforeJobFinished_EnumMember)]
    BeforeJobFinished = JobEventMax,

    [EnumMember(Value = BeforeBackupStarted_EnumMember)]
    BeforeBackupStarted = BackupOperationEventMin,

    /// <summary>
    /// With the current limits, AfterBackupFinished is 39 - 10 = 29 and AfterUploadsFinished is 29
    /// + 10 = 39, the top of the backup band. AfterRestoreFinished works out to 59 - 10 = 49.
    /// </summary>
    [EnumMember(Value = AfterBackupFinished_EnumMember)]
    AfterBackupFinished = BackupOperationEventMax - 10,

    [EnumMember(Value = AfterUploadsFinished_EnumMember)]
    AfterUploadsFinished = AfterBackupFinished + 10,

    [EnumMember(Value = BeforeRestoreStarted_EnumMember)]
    BeforeRestoreStarted = RestoreOperationEventMin,

    [EnumMember(Value = AfterRestoreFinished_EnumMember)]
    AfterRestoreFinished = RestoreOperationEventMax - 10
}

public static class JobRunEventTypeEnumDefs
{
    public const string EnumName = "JRET";

    public const string AfterJobStarted_EnumMember = "afer_job_started";
    public const string BeforeJobFinished_EnumMember = "before_job_finished";
    public const string BeforeBackupStarted_EnumMember = "before_backup_started";
    public const string AfterBackupFinished_EnumMember = "after_backup_finished";
    public const string AfterUploadsFinished_EnumMember = "after_uploads_finished";
    public const string BeforeRestoreStarted_EnumMember = "before_restore_started";
    public const string AfterRestoreFinished_EnumMember = "after_restore_finished";
    
    /// <summary>
    /// The bands are job 0–19, backup 20–39 and restore 40–59. Changing a limit changes the numeric
    /// value of every member derived from it.
    /// </summary>
    public const short JobEventMin = 0;
    public const short JobEventMax = 19;
    public const short BackupOperationEventMin = 20;
    public const short BackupOperationEventMax = 39;
    public const short RestoreOperationEventMin = 40;
    public const short RestoreOperationEventMax = 59;
}
