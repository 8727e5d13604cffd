/*
 * Supplies email templates from the Templates resources by passing their resource manager to the
 * resource-based provider base class.
 */
using Microsoft.Extensions.Logging;
using Tortevik.Notification.Common;

namespace Tortevik.SqlBak3.App.Notification.Email;

internal class EmailTemplateProvider : ResourceBasedTemplateProvider
{
    private static readonly System.Resources.ResourceManager[] TemplateResources = [Templates.ResourceManager];

    public EmailTemplateProvider(ILogger<EmailTemplateProvider>? logger = null)
        : base(TemplateResources, logger)
    {
    }
}
