/*
 * Public view of a token; a null ExpiresAt means no lifetime was given.
 */
using System;

namespace Tortevik.SqlBak3.OAuth2;

public interface IOAuth2TokenInfo
{
	string AccessToken { get; }
	string TokenType { get; }
	string? RefreshToken { get; }
	DateTime CreatedAt { get; }
	DateTime? ExpiresAt { get; }
}
