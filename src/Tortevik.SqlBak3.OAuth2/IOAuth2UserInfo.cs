/*
 * Provider-neutral user identity; both values may be null.
 */
namespace Tortevik.SqlBak3.OAuth2;

public interface IOAuth2UserInfo
{
	string? Email       { get; }
	string? DisplayName { get; }
}
