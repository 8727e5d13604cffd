/*
 * Maps the JSON settings of an FTP or SFTP proxy through one generic base. Its two enum type
 * parameters give each protocol its own proxy types and authentication methods. Enums are read
 * with the enum converter, and the password is read through the protected-string converter. A
 * missing key keeps the default from its initializer or stays null. Validation looks only at the
 * encoding name.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.App;

internal abstract class RebexProxySettingsDc<TProxyType, TProxyAuthenticationMethod> : IValidatableJson
	where TProxyType : struct, Enum
	where TProxyAuthenticationMethod : struct, Enum
{
	/// <summary>
	/// A constant, so the JSON name and the validation path stay the same.
	/// </summary>
	public const string Encoding_JsonProperty = "encoding";

	[JsonPropertyName("proxy_type")]
	[JsonConverter(typeof(JsonEnumConverter))]
	public TProxyType ProxyType { get; init; }

	[JsonPropertyName("host")]
	public string? Host { get; init; }

	[JsonPropertyName("port")]
	public int? Port { get; init; }

	[JsonPropertyName("authentication_method")]
	[JsonConverter(typeof(JsonEnumConverter))]
	public TProxyAuthenticationMethod AuthenticationMethod { get; init; }

	[JsonPropertyName("user_name")]
	public string? UserName { get; init; }

	[JsonPropertyName("password")]
	[JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
	public string? Password { get; init; }

	[JsonPropertyName("domain")]
	public string? Domain { get; init; }

	[JsonPropertyName("local_port_min")]
	public int? LocalPortMin { get; init; }

	[JsonPropertyName("local_port_max")]
	public int? LocalPortMax { get; init; }

	[JsonPropertyName(Encoding_JsonProperty)]
	public string? Encoding { get; init; }

	[JsonPropertyName("receive_buffer_size")]
	public int? ReceiveBufferSize { get; init; }

	[JsonPropertyName("send_buffer_size")]
	public int? SendBufferSize { get; init; }

	/// <summary>
	/// Not nullable: an absent key gives RebexProxyDefaults.Timeout rather than null.
	/// </summary>
	[JsonPropertyName("send_retry_timeout")]
	public int SendRetryTimeout { get; init; } = RebexProxyDefaults.Timeout;

	[JsonPropertyName("http_user_agent")]
	public string? HttpUserAgent { get; init; }

	[JsonPropertyName("bypass_proxy_on_local")]
	public bool BypassProxyOnLocal { get; init; } = RebexProxyDefaults.BypassProxyOnLocal;

	[JsonPropertyName("bypass_list")]
	public string[]? BypassList { get; init; }

	/// <summary>
	/// When no encoding is given there are no results; only a name that is present is checked.
	/// </summary>
	public IEnumerable<JsonValidationResult> Validate(string path) =>
		Encoding != null ? JsonValidationHelper.ValidateEncodingName(Encoding, path, Encoding_JsonProperty) : [];
}

internal class FtpProxySettingsDc : RebexProxySettingsDc<FtpProxyTypeEnum, FtpProxyAuthenticationMethodEnum>
{
}

internal class SftpProxySettingsDc : RebexProxySettingsDc<SftpProxyTypeEnum, SftpProxyAuthenticationMethodEnum>
{
}
