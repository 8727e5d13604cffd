/*
 * Holds a job's web proxy settings as read from JSON. Any absent key falls back to a default from
 * the proxy defaults. Validate reports problems with the address.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.App;

internal class WebProxySettingsDc : IValidatableJson
{
	public const string Address_JsonProperty = "address";

	[JsonPropertyName("proxy_type")]
	[JsonConverter(typeof(JsonEnumConverter))]
	public WebProxyTypeEnum ProxyType { get; init; } = WebProxyDefaults.ProxyType;

	[JsonPropertyName(Address_JsonProperty)]
	public string? Address { get; init; }

	[JsonPropertyName("bypass_proxy_on_local")]
	public bool BypassProxyOnLocal { get; init; } = WebProxyDefaults.BypassProxyOnLocal;

	[JsonPropertyName("bypass_list")]
	public string[]? BypassList { get; init; }

	[JsonPropertyName("use_default_credentials")]
	public bool UseDefaultCredentials { get; init; } = WebProxyDefaults.UseDefaultCredentials;

	[JsonPropertyName("user_name")]
	public string? UserName { get; init; }

	[JsonPropertyName("password")]
	[JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
	public string? Password { get; init; }

	[JsonPropertyName("domain")]
	public string? Domain { get; init; }

	/// <summary>
	/// The address is checked as a URL when the proxy type is Custom or when any address was given.
	/// For Custom, a missing address is passed on as an empty string, so the URL check still sees
	/// it. Any other type with no address yields no result.
	/// </summary>
	public IEnumerable<JsonValidationResult> Validate(string path) =>
		ProxyType == WebProxyTypeEnum.Custom || !string.IsNullOrEmpty(Address)
			? JsonValidationHelper.ValidateUrl(Address ?? string.Empty, path, Address_JsonProperty)
			: [];
}
