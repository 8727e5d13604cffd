using Tortevik.SqlBak3.App.Notification.Common;

namespace Tortevik.SqlBak3.App.Notification.Slack;

public sealed class SlackNotificationRecipient(string webhookUrl, string? channel) : INotificationRecipient
{
	public string WebhookUrl { get; } = webhookUrl;

	/// <summary>
	/// The channel to post to; null for the webhook's own channel.
	/// </summary>
	public string? Channel { get; } = channel;

	/// <summary>
	/// The channel, or the webhook URL with its secret last part masked.
	/// </summary>
	public string GetDisplayName() => Channel ?? WebhookUrl[..(WebhookUrl.LastIndexOf('/') + 1)] + "***";

	public bool Equals(INotificationRecipient? other)
		=> other is SlackNotificationRecipient recipient
		   && string.Equals(recipient.WebhookUrl, WebhookUrl, StringComparison.Ordinal)
		   && string.Equals(recipient.Channel, Channel, StringComparison.OrdinalIgnoreCase);
}
