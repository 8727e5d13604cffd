/*
 * Maps the Box user response onto the common user info, using the login as the email.
 */
using System.Text.Json.Serialization;
using static Tortevik.Utils.StringExtension;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetBoxUserInfoResponseData : IOAuth2UserInfo
{
	[JsonPropertyName("id")]
	public string? Id { get; init; }

	[JsonPropertyName("login")]
	public string? Login { get; init; }
	[JsonPropertyName("name")]
	public string? Name { get; init; }

	[JsonIgnore]
	string? IOAuth2UserInfo.Email       => Login;

	/// <summary>
	/// Chained fallbacks pick name, then login, then a label from the id, e.g. "Box user #42".
	/// </summary>
	[JsonIgnore]
	string? IOAuth2UserInfo.DisplayName => Name.NotNullOrWhiteSpace(Login).NotNullOrWhiteSpace($"Box user #{Id}");
}
