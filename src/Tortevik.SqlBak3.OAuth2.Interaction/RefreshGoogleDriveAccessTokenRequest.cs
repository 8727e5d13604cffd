/*
 * Refresh request to the Google token endpoint that clears both Scope and RedirectUri copied from
 * the settings.
 */
namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class RefreshGoogleDriveAccessTokenRequest : RefreshAccessTokenRequestBase
{
	public RefreshGoogleDriveAccessTokenRequest(string refreshToken, OAuth2Settings settings) : base(refreshToken, settings)
	{
		Scope       = null;
		RedirectUri = null;
	}

	public override string GetRequestBaseUri() => "https://oauth2.googleapis.com/token";
}
