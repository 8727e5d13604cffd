/*
 * Registers the notification services as singletons: a notification models factory, the email and
 * Slack registrations, then the notifications service.
 */
using Microsoft.Extensions.DependencyInjection;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Notification;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Email;
using Tortevik.SqlBak3.App.Notification.Factory;
using Tortevik.SqlBak3.App.Notification.Slack;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Config
    {
        /// <summary>
        /// Returns the collection from the last AddSingleton call so the caller can keep chaining
        /// registrations.
        /// </summary>
        public static IServiceCollection ConfigureNotifications(this IServiceCollection services) =>
            services.AddSingleton<INotificationModelsFactory, NotificationModelsFactory>()
                    .UseEmailNotifications()
                    .UseSlackNotifications()
                    .AddSingleton<INotificationsService, NotificationsService>();
    }
}
