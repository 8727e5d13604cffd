using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.Slack;
using Tortevik.Slack.Models;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.Common.Utils;

namespace Tortevik.SqlBak3.App.Notification.Slack;

/// <summary>
/// Turns a notification model into a Slack message and posts it to each recipient of the webhook.
/// </summary>
internal sealed class SlackNotificationService : AbstractNotificationService<SlackNotificationRecipient, ISlackNotificationResult, ISlackNotificationChannel>, ISlackNotificationService
{
	public SlackNotificationService(ILogger<SlackNotificationService>? logger = null)
		: base(logger)
	{
	}

	private static SlackMessage GetTestMessage(TestNotificationModel model, ISqlBakAppInfo appInfo) => new()
	{
		Text = $"[{appInfo.ProductName}] Testing Slack",
		Blocks =
		[
			new HeaderBlock($"[{appInfo.ProductName}] Testing Slack"),
			new SectionBlock { Text = new MarkdownTextElement($"This is a test message from {SlackUtils.BoldText(SlackUtils.EscapeText(appInfo.AgentName))}.") },
			new ContextBlock { Elements = [new PlainTextElement($"Sent at {model.CreatedAt:u}")] },
		]
	};

	protected override IAsyncEnumerable<INotificationResult> DoSendNotificationAsync(INotificationChannel notificationChannel, BaseNotificationModel model, NotificationContext context)
		=> notificationChannel is ISlackNotificationChannel slackNotificationChannel
			? DoSendNotificationAsync(slackNotificationChannel, model, context)
			: throw new DevException($"Expected {typeof(ISlackNotificationChannel)}.");

	protected override IAsyncEnumerable<ISlackNotificationResult> DoSendNotificationAsync(ISlackNotificationChannel notificationChannel, BaseNotificationModel model, NotificationContext context)
	{
		var message = model switch
		{
			TestNotificationModel x => GetTestMessage(x, context.AppInfo),
			_ => throw new NotImplementedException()
		};

		return SendToRecipientsAsync();

		async IAsyncEnumerable<ISlackNotificationResult> SendToRecipientsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			using var client = new SlackIncomingWebhookClient(notificationChannel.WebhookUrl, null!, Logger);
			foreach (var recipient in notificationChannel.Recipients)
			{
				SlackNotificationResult result;
				try
				{
					message.Channel = recipient.Channel;
					await client.SendMessageAsync(message, cancellationToken).ConfigureAwait(false);
					result = new SlackNotificationResult { Recipient = recipient, IsSuccess = true };
				}
				catch (Exception e)
				{
					Logger?.LogError(e, "Failed to send Slack message.");
					result = new SlackNotificationResult { Recipient = recipient, IsSuccess = false, ErrorMessage = e.GetFullMessage(" > ") };
				}

				yield return result;
			}
		}
	}

	private class SlackNotificationResult : ISlackNotificationResult
	{
		public required SlackNotificationRecipient Recipient { get; init; }

		public bool IsSuccess { get; init; }

		public string? ErrorMessage { get; init; }
	}
}
