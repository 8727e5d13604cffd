/*
 * Enumerates notification kinds: a test message and three job run outcomes, namely success,
 * failure and running too long. The numbers leave a gap, with Test at 1 and the job run kinds
 * starting at 11, so the job run kinds sit in their own range. Display attributes take names from
 * EnumStrings resources and give each member an Order for sorting.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Notification.NotificationTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Notification;

[EnumName(EnumName)]
public enum NotificationTypeEnum : short
{
    /// <summary>
    /// Order gives 0 to both Unknown and Test, and 1 to 3 to the job run kinds in the order they
    /// are listed.
    /// </summary>
    [EnumMember(Value = Unknown_EnumMember)]
    [Display(Name = nameof(EnumStrings.NotificationType_Unknown_Name), ShortName = nameof(EnumStrings.NotificationType_Unknown_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    Unknown = 0,
    
    [EnumMember(Value = Test_EnumMember)]
    [Display(Name = nameof(EnumStrings.NotificationType_Test_Name), ShortName = nameof(EnumStrings.NotificationType_Test_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    Test = 1,
    
    [EnumMember(Value = JobRunSuccess_EnumMember)]
    [Display(Name = nameof(EnumStrings.NotificationType_JobRunSuccess_Name), ShortName = nameof(EnumStrings.NotificationType_JobRunSuccess_ShortName), ResourceType = typeof(EnumStrings), Order = 1)]
    JobRunSuccess = 11,
    
    [EnumMember(Value = JobRunFailed_EnumMember)]
    [Display(Name = nameof(EnumStrings.NotificationType_JobRunFailed_Name), ShortName = nameof(EnumStrings.NotificationType_JobRunFailed_ShortName), ResourceType = typeof(EnumStrings), Order = 2)]
    JobRunFailed = 12,
    
    [EnumMember(Value = JobRunsTooLong_EnumMember)]
    [Display(Name = nameof(EnumStrings.NotificationType_JobRunsTooLong_Name), ShortName = nameof(EnumStrings.NotificationType_JobRunsTooLong_ShortName), ResourceType = typeof(EnumStrings), Order = 3)]
    JobRunsTooLong = 13
}

/// <summary>
/// EnumName NT tags the type, and each member string is the snake_case form of its member name.
/// </summary>
public static class NotificationTypeEnumDefs
{
    public const string EnumName = "NT";
    
    public const string Unknown_EnumMember = "unknown";
    public const string Test_EnumMember = "test";
    public const string JobRunSuccess_EnumMember = "job_run_success";
    public const string JobRunFailed_EnumMember = "job_run_failed";
    public const string JobRunsTooLong_EnumMember = "job_runs_too_long";
}
