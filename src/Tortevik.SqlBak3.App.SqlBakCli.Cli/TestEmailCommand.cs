/*
 * Sends a test notification to one email address and reports, per recipient, whether delivery
 * worked. DoRunAsync builds an email channel from the registered SMTP settings and the parsed
 * address. It wraps a TestNotificationModel and the app info in a NotificationContext and hands
 * them to INotificationsService. The resulting asynchronous sequence is fully collected before
 * anything is printed. The exit code is 1 if any result failed and 0 otherwise, including when no
 * results come back.
 */
using System.Net.Mail;
using Microsoft.Extensions.DependencyInjection;
using Tortevik.Cli.Common;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.App.Notification.Email;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Parsers;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

/// <summary>
/// Tests email notification module.
/// </summary>
[CliCommand("test-email", Converter = typeof(TestEmailCommandConverter), HelpIndex = 2, ResourceType = typeof(CliStrings),
    DisplayName = nameof(CliStrings.TestEmail_Cmd_DisplayName),
    Description = nameof(CliStrings.TestEmail_Cmd_Description2))]
internal class TestEmailCommand : AbstractCliCommand
{
    /// <summary>
    /// email
    /// </summary>
    [CliArgument(new[] { "email", "e" }, IsRequired = true, ValueParserType = typeof(MailAddressValueParser),
        ResourceType = typeof(CliStrings), DisplayName = nameof(CliStrings.TestEmail_Arg_EmailAddress))]
    public MailAddress EmailAddress { get; set; } = null!;

    /// <inheritdoc />
    protected override async Task<int> DoRunAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        int returnCode = 0;

        // EmailAddress is non-nullable only by declaration, so a missing bound value is reported
        // as a DevException rather than failing later.
        MailAddress mailAddress = this.EmailAddress
            ?? throw new DevException("Email address is not defined.");
        
        ISmtpSettings notificationSettings = serviceProvider.GetRequiredService<ISmtpSettings>();
        INotificationsService notificationService = serviceProvider.GetRequiredService<INotificationsService>();
        // The parsed address is the channel's only recipient.
        EmailNotificationChannel notificationChannel = new EmailNotificationChannel(notificationSettings,
            new[] { mailAddress }.Enumerate());
        TestNotificationModel notificationModel = new TestNotificationModel();
        NotificationContext notificationContext = new NotificationContext
        {
            NotificationCallback = null,
            AppInfo = serviceProvider.GetRequiredService<ISqlBakAppInfo>()
        };

        // ToArrayAsync drains the whole result stream, honouring the cancellation token, before
        // any line is printed.
        INotificationResult[] notificationResults = await notificationService
            .SendNotificationAsync(notificationChannel, notificationModel, notificationContext)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        foreach (INotificationResult notificationResult in notificationResults)
        {
            if (notificationResult.IsSuccess)
            {
                string msg = string.Format(AppStrings.TestEmail_Success_Msg1, notificationResult.GetRecipient().GetDisplayName());
                await Console.Out.WriteLineAsync(msg, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // The previous colour is kept so the finally block can restore it even if writing
                // throws or is cancelled.
                ConsoleColor color = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Red;
                // One failed recipient is enough to make the whole command return 1.
                returnCode = 1;

                try
                {
                    string msg = string.Format(AppStrings.TestEmail_Failed_Err1, notificationResult.GetRecipient().GetDisplayName());
                    await Console.Out.WriteLineAsync(msg, cancellationToken).ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(notificationResult.ErrorMessage))
                    {
                        // Details go to the error stream, while the failure line stays on standard
                        // output.
                        await Console.Error.WriteLineAsync(notificationResult.ErrorMessage, cancellationToken).ConfigureAwait(false);
                    }
                }
                finally
                {
                    Console.ForegroundColor = color;
                }
            }
        }
            
        return returnCode;
    }
}
