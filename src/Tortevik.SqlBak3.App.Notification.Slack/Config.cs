/*
 * Registers the Slack notification service as a single instance for the whole container, resolved
 * through its interface.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Tortevik.SqlBak3.App.Notification.Slack;

public static class Config
{
	public static IServiceCollection UseSlackNotifications(this IServiceCollection services)
		=> services.AddSingleton<ISlackNotificationService, SlackNotificationService>();
}
