/*
 * Email notification channel settings: the constructor fixes the base channel type to Email,
 * MailAddresses is a required member that must be supplied at initialization, and Smtp is optional
 * and stays null when unset.
 */
using System.Net.Mail;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Job.Common.Notification;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Notification;

namespace Tortevik.SqlBak3.App.Job.Notification.Settings;

public class JobEmailNotificationChannelSettings : AbstractJobNotificationChannelSettings
{
    public JobEmailNotificationChannelSettings() : base(NotificationChannelTypeEnum.Email) { }

    ///<see cref="IEmailNotificationChannelSettings.MailAddresses"/>
    public required MailAddress[] MailAddresses { get; init; }

    ///<see cref="IEmailNotificationChannelSettings.Smtp"/>
    public ISmtpSettings? Smtp { get; init; }
}
