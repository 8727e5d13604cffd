/*
 * Code-exchange request posted to the Dropbox token endpoint, with Scope cleared after the base
 * copied it.
 */
namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetDropboxAccessTokenRequest : GetAccessTokenRequestBase
{
	public GetDropboxAccessTokenRequest(string authorizationCode, OAuth2Settings settings) : base(authorizationCode, settings)
	{
		Scope = null;
	}

	public override string GetRequestBaseUri() => "https://api.dropboxapi.com/oauth2/token";
}
