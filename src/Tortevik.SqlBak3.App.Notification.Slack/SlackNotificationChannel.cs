using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Slack;

/// <summary>
/// A Slack incoming webhook: one recipient per channel, or one for the webhook's own channel when none is given.
/// </summary>
public class SlackNotificationChannel : ISlackNotificationChannel
{
	public SlackNotificationChannel(string webhookUrl, IEnumerable<string?>? channels)
	{
		WebhookUrl = webhookUrl;
		Recipients = channels.IsNullOrEmpty()
			? [new SlackNotificationRecipient(webhookUrl, null)]
			: channels!.Select(p => new SlackNotificationRecipient(webhookUrl, p)).ToArray();
	}

	public string WebhookUrl { get; }

	public IEnumerable<SlackNotificationRecipient> Recipients { get; }

	public INotificationChannel Clone(IEnumerable<INotificationRecipient>? recipients)
		=> new SlackNotificationChannel(WebhookUrl, (recipients ?? Recipients).Cast<SlackNotificationRecipient>().Select(p => p.Channel));
}
