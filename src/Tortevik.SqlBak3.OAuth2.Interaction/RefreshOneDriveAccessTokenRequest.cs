/*
 * Refresh request to the Microsoft identity token endpoint for the given tenant; it clears
 * RedirectUri but keeps Scope from the settings.
 */
namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class RefreshOneDriveAccessTokenRequest : RefreshAccessTokenRequestBase
{
	private readonly string _tenant;

	public RefreshOneDriveAccessTokenRequest(string tenant, string refreshToken, OAuth2Settings settings) : base(refreshToken, settings)
	{
		_tenant = tenant;
		RedirectUri = null;
	}

	public override string GetRequestBaseUri() => "https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token".Replace("{tenant}", _tenant);
}
