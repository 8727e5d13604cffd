/*
 * Registers NotificationChannelFactory as the singleton INotificationChannelFactory, so the
 * container resolves one shared instance, and returns the collection for chaining.
 */
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Notification.Factory;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Config
{
    public static IServiceCollection UseDefaultNotificationChannelFactory(this IServiceCollection services) =>
        services.AddSingleton<INotificationChannelFactory, NotificationChannelFactory>();
}
