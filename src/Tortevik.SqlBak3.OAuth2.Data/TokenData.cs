/*
 * Holds a parsed OAuth2 token response and derives its expiry from the UTC time the object was
 * built.
 */
using System;
using System.Text.Json.Serialization;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal class TokenData : IOAuth2TokenInfo
{
	[JsonPropertyName("access_token")]
	public string AccessToken {
		// A missing or empty token only fails when the property is read, not while the JSON is
		// parsed.
		get => !string.IsNullOrEmpty(_accessToken) ? _accessToken : throw new Exception("Invalid access token value.");
		init => _accessToken = value;
	}
	
	[JsonPropertyName("token_type")]
	public string TokenType {
		get => !string.IsNullOrEmpty(_tokenType) ? _tokenType : throw new Exception("Invalid token type value.");
		init => _tokenType = value;
	}
	
	[JsonPropertyName("refresh_token")]
	public string? RefreshToken { get; init; }

	[JsonIgnore]
	public DateTime CreatedAt { get; init; }

	[JsonPropertyName("expires_in")]
	public int? ExpiresIn { get; init; }
	
	/// <summary>
	/// Example: created at 10:00:00 UTC with expires_in 3600 gives 11:00:00; with no expires_in the
	/// expiry is null.
	/// </summary>
	[JsonIgnore]
	public DateTime? ExpiresAt => ExpiresIn.HasValue ? CreatedAt.AddSeconds(ExpiresIn.Value) : null;

	public TokenData()
	{
		CreatedAt = DateTime.UtcNow;
	}

	private string? _accessToken;
	private string? _tokenType;
}
