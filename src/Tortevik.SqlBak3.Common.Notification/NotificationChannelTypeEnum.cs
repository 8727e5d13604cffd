/*
 * Lists the channels a notification can go out on, email and Slack, with Unknown at zero. Each
 * member has an EnumMember string for serialization and a Display attribute whose Name and
 * ShortName are EnumStrings resource keys. The Order values rank the members 0, 1, 2 wherever the
 * Display metadata is used to sort them.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;
using static Tortevik.SqlBak3.Common.Notification.NotificationChannelTypeEnumDefs;

namespace Tortevik.SqlBak3.Common.Notification;

[EnumName(EnumName)]
public enum NotificationChannelTypeEnum : short
{
    [EnumMember(Value = Unknown_EnumMember)]
    [Display(Name = nameof(EnumStrings.NotificationChannelType_Unknown_Name), ShortName = nameof(EnumStrings.NotificationChannelType_Unknown_ShortName), ResourceType = typeof(EnumStrings), Order = 0)]
    Unknown = 0,

    [EnumMember(Value = Email_EnumMember)]
    [Display(Name = nameof(EnumStrings.NotificationChannelType_Email_Name), ShortName = nameof(EnumStrings.NotificationChannelType_Email_ShortName), ResourceType = typeof(EnumStrings), Order = 1)]
    Email = 1,

    [EnumMember(Value = Slack_EnumMember)]
    [Display(Name = nameof(EnumStrings.NotificationChannelType_Slack_Name), ShortName = nameof(EnumStrings.NotificationChannelType_Slack_ShortName), ResourceType = typeof(EnumStrings), Order = 2)]
    Slack = 2
}

/// <summary>
/// These are const so that the EnumName and EnumMember attribute arguments above can use them.
/// </summary>
public static class NotificationChannelTypeEnumDefs
{
    public const string EnumName = "NCT";
    
    public const string Unknown_EnumMember = "unknown";
    public const string Email_EnumMember = "email";
    public const string Slack_EnumMember = "slack";
}
