/*
 * Sends notifications to Slack through an incoming webhook. The message is built once per send
 * from the model: either a short test message, or a job-run report. The report is rendered as the
 * text attachment of the matching e-mail report and cut into code-block sections. The same message
 * is then posted to each recipient of the channel, with only its Channel field changed between
 * posts. Each recipient yields its own result as soon as it has been tried. A failure is caught,
 * logged and turned into a failed result, so it does not stop the remaining recipients.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.Slack;
using Tortevik.Slack.Models;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.App.Notification.Email.Models;
using Tortevik.SqlBak3.Common.Utils;

namespace Tortevik.SqlBak3.App.Notification.Slack;

/// <summary>
/// Turns a notification model into a Slack message and posts it to each recipient of the webhook.
/// </summary>
internal sealed class SlackNotificationService : AbstractNotificationService<SlackNotificationRecipient, ISlackNotificationResult, ISlackNotificationChannel>, ISlackNotificationService
{
	/// <summary>
	/// Creates, for each send, the HTTP client handed to the webhook client.
	/// </summary>
	private readonly IHttpClientFactory _httpClientFactory;

	/// <param name="httpClientFactory">Gives the app's HTTP client, with its web proxy.</param>
	public SlackNotificationService(IHttpClientFactory httpClientFactory, ILogger<SlackNotificationService>? logger = null)
		: base(logger)
	{
		_httpClientFactory = httpClientFactory;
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

	/// <summary>
	/// The job-run report: its subject as the header, the text of the e-mail report (details and log) in code blocks.
	/// </summary>
	private static async Task<SlackMessage> GetJobRunReportMessageAsync(JobRunReportNotificationModel model, ISqlBakAppInfo appInfo, CancellationToken cancellationToken)
	{
		// Reuses the e-mail report models, so the Slack text is the same as the e-mail's text
		// attachment. Any other report model throws.
		JobRunReportEmailModel report = model switch
		{
			BackupJobRunReportNotificationModel x => new BackupJobRunReportEmailModel(x) { ProductName = appInfo.ProductName, AgentId = appInfo.AgentId, AgentName = appInfo.AgentName },
			RestoreJobRunReportNotificationModel x => new RestoreJobRunReportEmailModel(x) { ProductName = appInfo.ProductName, AgentId = appInfo.AgentId, AgentName = appInfo.AgentName },
			MaintenanceJobRunReportNotificationModel x => new MaintenanceJobRunReportEmailModel(x) { ProductName = appInfo.ProductName, AgentId = appInfo.AgentId, AgentName = appInfo.AgentName },
			_ => throw new NotImplementedException(),
		};
		using var stream = new MemoryStream();
		await report.WriteTxtAttachmentAsync(stream, cancellationToken).ConfigureAwait(false);
		// Rewinds after writing, so the reader starts at the beginning of the report.
		stream.Position = 0;
		// Escapes &, < and > for Slack's text markup. & is replaced first, so the entities added
		// afterwards are not escaped a second time.
		string text = (await new StreamReader(stream).ReadToEndAsync(cancellationToken).ConfigureAwait(false)).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		// Starts with one empty section, so sections[^1] always exists.
		var sections = new List<string> { string.Empty };
		// Any line longer than MaxSectionLength is cut to that length first, so no single line can
		// overflow a section. Example: a section holding 2500 characters followed by a
		// 600-character line gives 3100 > 2990, so that line starts a new section. The appended
		// newline lets a section reach MaxSectionLength + 1 characters.
		foreach (var line in text.TrimEnd().Split(Environment.NewLine).Select(p => p.Length > MaxSectionLength ? p[..MaxSectionLength] : p))
		{
			if (sections[^1].Length + line.Length > MaxSectionLength)
			{
				sections.Add(string.Empty);
			}
			sections[^1] += line + "\n";
		}
		// The header is cut to 150 characters, and only the first 10 non-empty sections are kept,
		// so the rest of a long report is dropped.
		return new SlackMessage
		{
			Text = report.Subject,
			Blocks =
			[
				new HeaderBlock(report.Subject.Length > 150 ? report.Subject[..150] : report.Subject),
				.. sections.Where(p => p.Length > 0).Take(10).Select(p => new SectionBlock { Text = new MarkdownTextElement("```" + p + "```") }),
				new ContextBlock { Elements = [new PlainTextElement($"{appInfo.ProductName}, agent {appInfo.AgentName}")] },
			]
		};
	}

	/// <summary>
	/// With the six backticks added around it, a section stays at or below 2997 characters.
	/// </summary>
	private const int MaxSectionLength = 2990;

	/// <summary>
	/// Accepts only Slack channels and forwards them to the typed overload; any other channel type
	/// throws.
	/// </summary>
	protected override IAsyncEnumerable<INotificationResult> DoSendNotificationAsync(INotificationChannel notificationChannel, BaseNotificationModel model, NotificationContext context)
		=> notificationChannel is ISlackNotificationChannel slackNotificationChannel
			? DoSendNotificationAsync(slackNotificationChannel, model, context)
			: throw new DevException($"Expected {typeof(ISlackNotificationChannel)}.");

	protected override IAsyncEnumerable<ISlackNotificationResult> DoSendNotificationAsync(ISlackNotificationChannel notificationChannel, BaseNotificationModel model, NotificationContext context)
	{
		// Returns the iterator without running it. The message is built and posted only while the
		// caller enumerates, and the cancellation token comes from that enumeration through
		// EnumeratorCancellation.
		return SendToRecipientsAsync();

		async IAsyncEnumerable<ISlackNotificationResult> SendToRecipientsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			var message = model switch
			{
				TestNotificationModel x => GetTestMessage(x, context.AppInfo),
				JobRunReportNotificationModel x => await GetJobRunReportMessageAsync(x, context.AppInfo, cancellationToken).ConfigureAwait(false),
				_ => throw new NotImplementedException()
			};
			// One webhook client serves every recipient and is disposed when the enumeration ends
			// or is abandoned.
			using var client = new SlackIncomingWebhookClient(notificationChannel.WebhookUrl, _httpClientFactory.CreateClient(), Logger);
			foreach (var recipient in notificationChannel.Recipients)
			{
				SlackNotificationResult result;
				try
				{
					// The same message object is reused for every recipient. Setting Channel
					// before each post is what routes it; null posts to the webhook's own channel.
					message.Channel = recipient.Channel;
					await client.SendMessageAsync(message, cancellationToken).ConfigureAwait(false);
					result = new SlackNotificationResult { Recipient = recipient, IsSuccess = true };
				}
				catch (Exception e)
				{
					// Every exception is caught here, cancellation included, so one failed
					// recipient does not stop the others. The result carries the full message
					// chain joined with " > ".
					Logger?.LogError(e, "Failed to send Slack message.");
					result = new SlackNotificationResult { Recipient = recipient, IsSuccess = false, ErrorMessage = e.GetFullMessage(" > ") };
				}

				// Yielded outside the try block because C# does not allow yield return inside a
				// try that has a catch clause.
				yield return result;
			}
		}
	}

	/// <summary>
	/// The outcome for one recipient; ErrorMessage is set only on failure.
	/// </summary>
	private class SlackNotificationResult : ISlackNotificationResult
	{
		public required SlackNotificationRecipient Recipient { get; init; }

		public bool IsSuccess { get; init; }

		public string? ErrorMessage { get; init; }
	}
}
