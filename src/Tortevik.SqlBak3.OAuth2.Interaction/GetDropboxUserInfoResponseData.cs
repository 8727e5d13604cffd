/*
 * Maps the Dropbox account response onto the common user info; the display name sits inside a
 * nested name object.
 */
using System.Text.Json.Serialization;
using static Tortevik.Utils.StringExtension;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetDropboxUserInfoResponseData : IOAuth2UserInfo
{
	[JsonPropertyName("account_id")]
	public string? AccountId { get; set; }

	[JsonPropertyName("email")]
	public string? Email { get; set; }

	[JsonPropertyName("name")]
	public NameData? Name { get; set; }

	[JsonIgnore]
	string? IOAuth2UserInfo.Email       => Email;

	/// <summary>
	/// Order of preference: display name, then email, then "Dropbox user #" plus the account id.
	/// </summary>
	[JsonIgnore]
	string? IOAuth2UserInfo.DisplayName => (Name?.DisplayName).NotNullOrWhiteSpace(Email).NotNullOrWhiteSpace($"Dropbox user #{AccountId}");

	internal class NameData
	{
		[JsonPropertyName("display_name")]
		public string? DisplayName { get; init; }
	}
}
