/*
 * Maps the JSON SMTP settings. The two mail addresses are parsed into MailAddress values, and the
 * password is read through the protected-string converter. Port, SSL and default-credentials fall
 * back to SmtpDefaults when their keys are absent.
 */
using System.Net.Mail;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.App;

internal class SmtpSettingsDc : IValidatableJson
{
	public const string Host_JsonProperty = "host";
	public const string Port_JsonProperty = "port";
	public const string FromEmailAddress_JsonProperty = "from_email_address";

	[JsonPropertyName(Host_JsonProperty)]
	public string? Host { get; init; }

	[JsonPropertyName(Port_JsonProperty)]
	public int Port { get; init; } = SmtpDefaults.Port;

	[JsonPropertyName(FromEmailAddress_JsonProperty)]
	[JsonConverter(typeof(JsonMailAddressConverter))]
	public MailAddress? FromEmailAddress { get; init; }

	[JsonPropertyName("sender_email_address")]
	[JsonConverter(typeof(JsonMailAddressConverter))]
	public MailAddress? SenderEmailAddress { get; init; }

	[JsonPropertyName("is_ssl_enabled")]
	public bool IsSslEnabled { get; init; } = SmtpDefaults.EnableSsl;

	[JsonPropertyName("use_default_credentials")]
	public bool UseDefaultCredentials { get; init; } = SmtpDefaults.UseDefaultCredentials;

	[JsonPropertyName("user_name")]
	public string? UserName { get; init; }

	[JsonPropertyName("password")]
	[JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
	public string? Password { get; init; }

	/// <summary>
	/// Host must not be blank, and the from address must be present. The port is range-checked even
	/// when it came from the default. Example: a missing host with port 0 gives two results, one
	/// for the required host and one for the range.
	/// </summary>
	public IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(
		string.IsNullOrWhiteSpace(Host) ? [JsonValidationHelper.RequiredValueNotSpecified(path, Host_JsonProperty)] : [],
		FromEmailAddress == null ? [JsonValidationHelper.RequiredValueNotSpecified(path, FromEmailAddress_JsonProperty)] : [],
		JsonValidationHelper.ValidateRange(Port, 1, 65535, path, Port_JsonProperty));
}
