/*
 * Sets up the shared Razor renderer for email. The constructor passes the email template provider
 * to the base class, which does the rendering. It also passes an assembly list, built once from
 * marker types in the template definitions, utilities, notification models, source kinds and URL
 * builder libraries.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Tortevik.Notification.Common;
using Tortevik.Razor;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Email;

internal class EmailMessageRenderer : RazorMessageRenderer
{
    private static readonly Assembly[] AssemblyReference
        =
        [
            typeof(TemplateDefs).Assembly,
            typeof(StringExtension).Assembly,
            typeof(BaseNotificationModel).Assembly,
            typeof(SourceObjectKindEnum).Assembly,
            typeof(ISqlBakAppUrlBuilder).Assembly,
        ];

    public EmailMessageRenderer(EmailTemplateProvider templateProvider, ILogger<EmailMessageRenderer>? logger = null)
        : base(templateProvider, AssemblyReference, logger)
    {
    }
}
