/*
 * Code-exchange request posted to the Google token endpoint, with Scope cleared after the base
 * copied it.
 */
namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetGoogleDriveAccessTokenRequest : GetAccessTokenRequestBase
{
	public GetGoogleDriveAccessTokenRequest(string authorizationCode, OAuth2Settings settings) : base(authorizationCode, settings)
	{
		Scope = null;
	}

	public override string GetRequestBaseUri() => "https://oauth2.googleapis.com/token";
}
