/*
 * Registers the email notification pieces as singletons: the template provider, the renderer built
 * on it, and the service exposed as IEmailNotificationService.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;

namespace Tortevik.SqlBak3.App.Notification.Email;

[ExcludeFromCodeCoverage]
public static class Config
{
    public static IServiceCollection UseEmailNotifications(this IServiceCollection services)
        => services.AddSingleton<EmailTemplateProvider>()
            .AddSingleton<EmailMessageRenderer>()
            .AddSingleton<IEmailNotificationService, EmailNotificationService>()
    ;
}
