/*
 * Sends a test notification to a Slack webhook and reports each result, in the same way as the
 * email test. The --url value may be given plainly or encrypted by StringProtector; DoRunAsync
 * tries decryption first and otherwise uses the text as given. It then builds a
 * SlackNotificationChannel, sends a TestNotificationModel through INotificationsService and
 * collects every result. It prints a success line for each delivered result and a red failure line
 * for each failed one. The exit code is 1 if any send failed and 0 otherwise.
 */
using Microsoft.Extensions.DependencyInjection;
using Tortevik.Cli.Common;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.App.Notification.Slack;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

/// <summary>
/// Tests Slack notification module.
/// </summary>
[CliCommand("test-slack", Converter = typeof(TestSlackCommandConverter), HelpIndex = 2, ResourceType = typeof(CliStrings),
    DisplayName = nameof(CliStrings.TestSlack_Cmd_DisplayName),
    Description = nameof(CliStrings.TestSlack_Cmd_Description2))]
internal class TestSlackCommand : AbstractCliCommand
{
    /// <summary>
    /// url
    /// </summary>
    [CliArgument(new[] { "url", "u" }, IsRequired = true,
        ResourceType = typeof(CliStrings), DisplayName = nameof(CliStrings.TestSlack_Arg_Url))]
    public string Url { get; set; } = null!;

    /// <inheritdoc />
    protected override async Task<int> DoRunAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        int returnCode = 0;

        // If TryDecryptAsString succeeds, the decrypted text is used, so a value produced by
        // StringProtector.Encrypt, such as the encrypt command's output, can be passed. Otherwise
        // the raw argument is taken unchanged, for example a plain https webhook address.
        string? url = StringProtector.TryDecryptAsString(this.Url, out string? x) ? x : this.Url;
        // Null here means decryption yielded no text or no URL was bound; either case is reported
        // as a DevException.
        if (url == null)
            throw new DevException("Slack webhook url is not defined.");

        INotificationsService notificationService = serviceProvider.GetRequiredService<INotificationsService>();
        SlackNotificationChannel notificationChannel = new SlackNotificationChannel(url, null);
        TestNotificationModel notificationModel = new TestNotificationModel();
        NotificationContext notificationContext = new NotificationContext
        {
            NotificationCallback = null,
            AppInfo = serviceProvider.GetRequiredService<ISqlBakAppInfo>()
        };

        // The whole result stream is collected before printing, so the output follows the order of
        // the returned results.
        INotificationResult[] notificationResults = await notificationService
            .SendNotificationAsync(notificationChannel, notificationModel, notificationContext)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        foreach (INotificationResult notificationResult in notificationResults)
        {
            if (notificationResult.IsSuccess)
            {
                string msg = string.Format(AppStrings.TestSlack_Success_Msg1, notificationResult.GetRecipient().GetDisplayName());
                await Console.Out.WriteLineAsync(msg, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // The colour is saved and restored in finally, so a failing or cancelled write
                // does not leave the console red.
                ConsoleColor color = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Red;
                returnCode = 1;

                try
                {
                    string msg = string.Format(AppStrings.TestSlack_Failed_Err1, notificationResult.GetRecipient().GetDisplayName());
                    await Console.Out.WriteLineAsync(msg, cancellationToken).ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(notificationResult.ErrorMessage))
                    {
                        // Error details go to standard error, and the failure line goes to
                        // standard output.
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
