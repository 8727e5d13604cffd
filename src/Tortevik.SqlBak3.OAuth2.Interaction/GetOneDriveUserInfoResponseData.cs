/*
 * Maps the Microsoft Graph user reply onto the common user info.
 */
using System.Text.Json.Serialization;
using static Tortevik.Utils.StringExtension;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetOneDriveUserInfoResponseData : IOAuth2UserInfo
{
	[JsonPropertyName("id")]
	public string? Id { get; init; }

	[JsonPropertyName("mail")]
	public string? Mail { get; init; }
	
	[JsonPropertyName("userPrincipalName")]
	public string? UserPrincipalName { get; init; }

	[JsonPropertyName("displayName")]
	public string? DisplayName { get; init; }

	/// <summary>
	/// The email falls back to userPrincipalName when mail is blank; the display name tries
	/// displayName, mail and userPrincipalName before the "OneDrive user #" id label.
	/// </summary>
	[JsonIgnore]
	string? IOAuth2UserInfo.Email       => Mail.NotNullOrWhiteSpace(UserPrincipalName);

	[JsonIgnore]
	string? IOAuth2UserInfo.DisplayName => DisplayName.NotNullOrWhiteSpace(Mail).NotNullOrWhiteSpace(UserPrincipalName).NotNullOrWhiteSpace($"OneDrive user #{Id}");
}
