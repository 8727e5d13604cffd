using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Notification;

/// <summary>
/// Where a job's success or failure notice goes: e-mail addresses (through the SMTP server of the app settings)
/// and a Slack webhook.
/// </summary>
internal class NotificationSettingsDc : IValidatableJson
{
    public const string MailAddresses_JsonProperty = "mail_addresses";
    public const string SlackWebhookUrl_JsonProperty = "slack_webhook_url";
    public const string Threshold_JsonProperty = "threshold";

    [JsonPropertyName(MailAddresses_JsonProperty)]
    public string[]? MailAddresses { get; init; }

    [JsonPropertyName(SlackWebhookUrl_JsonProperty)]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? SlackWebhookUrl { get; init; }

    [JsonPropertyName("slack_channels")]
    public string[]? SlackChannels { get; init; }

    /// <summary>
    /// Success notice of a backup job: not sent when the run made differential backups only.
    /// </summary>
    [JsonPropertyName("skip_differential")]
    public bool? SkipDifferential { get; init; }

    /// <summary>
    /// Success notice of a backup job: not sent when the run made incremental backups only.
    /// </summary>
    [JsonPropertyName("skip_incremental")]
    public bool? SkipIncremental { get; init; }

    /// <summary>
    /// Failure notice: sent only after this many failed runs in a row.
    /// </summary>
    [JsonPropertyName(Threshold_JsonProperty)]
    public int? Threshold { get; init; }

    public IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(
        MailAddresses == null && SlackWebhookUrl == null ? [JsonValidationHelper.RequiredValueNotSpecified(path, MailAddresses_JsonProperty)] : [],
        (MailAddresses ?? []).SelectMany((p, i) => JsonValidationHelper.ValidateEmailAddress(p, path, $"{MailAddresses_JsonProperty}[{i:d}]")),
        SlackWebhookUrl != null ? JsonValidationHelper.ValidateUrl(SlackWebhookUrl, path, SlackWebhookUrl_JsonProperty) : [],
        Threshold is int threshold ? JsonValidationHelper.ValidateMinValue(threshold, 1, false, path, Threshold_JsonProperty) : []);
}
