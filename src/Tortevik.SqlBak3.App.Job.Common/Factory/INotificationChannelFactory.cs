using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.App.Notification.Common;

namespace Tortevik.SqlBak3.App.Job.Common.Factory;

/// <summary>
/// Makes the channel (e-mail, Slack) that a job's notification goes through.
/// </summary>
public interface INotificationChannelFactory
{
    INotificationChannel CreateNotificationChannel(AbstractJobNotificationChannelSettings channelSettings);
}
