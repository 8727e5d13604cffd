/*
 * Code-exchange request to the Microsoft identity token endpoint; the tenant given to the
 * constructor is placed into the URL path.
 */
namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetOneDriveAccessTokenRequest : GetAccessTokenRequestBase
{
	private readonly string _tenant;

	public GetOneDriveAccessTokenRequest(string tenant, string authorizationCode, OAuth2Settings settings) : base(authorizationCode, settings)
	{
		_tenant = tenant;
	}

	public override string GetRequestBaseUri() => "https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token".Replace("{tenant}", _tenant);
}
