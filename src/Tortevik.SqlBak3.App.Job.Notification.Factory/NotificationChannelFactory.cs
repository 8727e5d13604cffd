using Microsoft.Extensions.DependencyInjection;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.App.Job.Notification.Settings;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Email;
using Tortevik.SqlBak3.App.Notification.Slack;
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.Job.Notification.Factory;

/// <summary>
/// E-mail goes through the channel's own SMTP server, or else the one of the app settings (none: the channel has no SMTP settings).
/// </summary>
public class NotificationChannelFactory(IServiceProvider serviceProvider) : INotificationChannelFactory
{
    /// <summary>
    /// GetService returns null when ISmtpSettings is not registered, and that null is passed to
    /// EmailNotificationChannel as is. Unknown settings types throw DevException.
    /// </summary>
    public INotificationChannel CreateNotificationChannel(AbstractJobNotificationChannelSettings channelSettings) => channelSettings switch
    {
        JobEmailNotificationChannelSettings email => new EmailNotificationChannel(email.Smtp ?? serviceProvider.GetService<ISmtpSettings>()!, email.MailAddresses),
        JobSlackNotificationChannelSettings slack => new SlackNotificationChannel(slack.WebhookUrl, slack.Channels),
        _ => throw new DevException($"Unsupported notification channel settings \"{channelSettings.GetType()}\"."),
    };
}
