/*
 * Refresh request to the Dropbox token endpoint that clears both Scope and RedirectUri copied from
 * the settings.
 */
namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class RefreshDropboxAccessTokenRequest : RefreshAccessTokenRequestBase
{
	public RefreshDropboxAccessTokenRequest(string refreshToken, OAuth2Settings settings) : base(refreshToken, settings)
	{
		Scope       = null;
		RedirectUri = null;
	}

	public override string GetRequestBaseUri() => "https://api.dropboxapi.com/oauth2/token";
}
