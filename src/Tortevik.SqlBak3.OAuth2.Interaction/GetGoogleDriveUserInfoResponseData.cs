/*
 * Maps the Google Drive about response, whose user data is nested under "user", onto the common
 * user info.
 */
using System.Text.Json.Serialization;
using static Tortevik.Utils.StringExtension;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetGoogleDriveUserInfoResponseData : IOAuth2UserInfo
{
	[JsonPropertyName("user")]
	public UserData? User { get; init; }

	[JsonIgnore]
	string? IOAuth2UserInfo.Email       => User?.EmailAddress;

	/// <summary>
	/// A missing user object gives a fixed unknown-user label; otherwise display name, then email,
	/// then the permission-id label.
	/// </summary>
	[JsonIgnore]
	string? IOAuth2UserInfo.DisplayName => User == null ? "Unknown GoogleDrive user" : User.DisplayName.NotNullOrWhiteSpace(User.EmailAddress).NotNullOrWhiteSpace($"GoogleDrive user #{User.PermissionId}");

	internal class UserData
	{
		[JsonPropertyName("displayName")]
		public string? DisplayName { get; init; }

		[JsonPropertyName("emailAddress")]
		public string? EmailAddress { get; init; }

		[JsonPropertyName("permissionId")]
		public string? PermissionId { get; init; }
	}
}
