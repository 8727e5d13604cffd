/*
 * Token request for the refresh-token grant, sending the stored refresh token as the
 * "refresh_token" body field beside the shared client fields.
 */
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal abstract class RefreshAccessTokenRequestBase : AccessTokenRequestBase
{
	protected RefreshAccessTokenRequestBase(string refreshToken, OAuth2Settings settings) : base(GrandTypeRefreshToken, settings)
	{
		RefreshToken = refreshToken;
	}

	[RestRequestData("refresh_token", RestRequestDataAttribute.PlacementEnum.Body)]
	public string RefreshToken { get; }
}
