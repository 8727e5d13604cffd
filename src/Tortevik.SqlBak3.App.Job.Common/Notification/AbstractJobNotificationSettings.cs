/*
 * Models a job's notices. Each notice has a type fixed by its subclass's constructor and a list of
 * channels, which defaults to empty. The success, failure and runs-too-long interfaces add only
 * what each one needs: a failure threshold or an expected duration.
 */
using Tortevik.SqlBak3.Common.Notification;

namespace Tortevik.SqlBak3.App.Job.Common.Notification;

/// <summary>
/// A notice that a job run sends, and the channels it goes through.
/// </summary>
public interface IJobNotificationSettings
{
    NotificationTypeEnum NotificationType { get; }

    IEnumerable<AbstractJobNotificationChannelSettings> Channels { get; }
}

public interface IJobRunSuccessNotificationSettings : IJobNotificationSettings;

public interface IJobRunFailedNotificationSettings : IJobNotificationSettings
{
    int? Threshold { get; }
}

public interface IJobRunsTooLongNotificationSettings : IJobNotificationSettings
{
    int ExpectedDuration { get; }
}

public abstract class AbstractJobNotificationSettings : IJobNotificationSettings
{
    protected AbstractJobNotificationSettings(NotificationTypeEnum notificationType)
    {
        NotificationType = notificationType;
    }

    public NotificationTypeEnum NotificationType { get; }

    public IEnumerable<AbstractJobNotificationChannelSettings> Channels { get; init; } = [];
}

/// <summary>
/// Only the channel type is common to all channels; each channel's own fields live in its subclass,
/// which INotificationChannelFactory turns into a working channel.
/// </summary>
public abstract class AbstractJobNotificationChannelSettings
{
    protected AbstractJobNotificationChannelSettings(NotificationChannelTypeEnum notificationChannelType)
    {
        NotificationChannelType = notificationChannelType;
    }

    public NotificationChannelTypeEnum NotificationChannelType { get; }
}
