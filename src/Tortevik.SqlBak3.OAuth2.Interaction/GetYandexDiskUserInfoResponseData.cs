/*
 * Maps the Yandex.Disk reply's nested user block onto the common user info, with the login serving
 * as the email.
 */
using System.Text.Json.Serialization;
using static Tortevik.Utils.StringExtension;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetYandexDiskUserInfoResponseData : IOAuth2UserInfo
{
	[JsonPropertyName("user")]
	public UserData? User { get; init; }

	[JsonIgnore]
	string? IOAuth2UserInfo.Email       => User?.Login;

	/// <summary>
	/// No user block gives a fixed unknown-user label; otherwise display name, then login, then the
	/// uid-based label.
	/// </summary>
	[JsonIgnore]
	string? IOAuth2UserInfo.DisplayName => User == null ? "Unknown Yandex.Disk user" : User.DisplayName.NotNullOrWhiteSpace(User.Login).NotNullOrWhiteSpace($"Yandex.Disk user #{User.Id}");

	internal class UserData
	{
		[JsonPropertyName("uid")]
		public string? Id { get; init; }

		[JsonPropertyName("login")]
		public string? Login { get; init; }

		[JsonPropertyName("country")]
		public string? Country { get; init; }

		[JsonPropertyName("display_name")]
		public string? DisplayName { get; init; }
	}
}
