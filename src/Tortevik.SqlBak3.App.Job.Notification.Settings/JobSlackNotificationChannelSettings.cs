/*
 * Slack notification channel settings: the constructor fixes the base channel type to Slack,
 * WebhookUrl is a required member that must be supplied at initialization, and Channels is
 * optional and stays null when unset.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.Common.Notification;

namespace Tortevik.SqlBak3.App.Job.Notification.Settings;

public class JobSlackNotificationChannelSettings : AbstractJobNotificationChannelSettings
{
    public JobSlackNotificationChannelSettings() : base(NotificationChannelTypeEnum.Slack) { }

    ///<see cref="ISlackNotificationChannelSettings.WebhookUrl"/>
    public required string WebhookUrl { get; init; }

    ///<see cref="ISlackNotificationChannelSettings.Channels"/>
    public string[]? Channels { get; init; }
}
