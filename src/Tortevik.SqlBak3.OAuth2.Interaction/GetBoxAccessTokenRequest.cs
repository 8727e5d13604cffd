namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetBoxAccessTokenRequest : GetAccessTokenRequestBase
{
	public GetBoxAccessTokenRequest(string authorizationCode, OAuth2Settings settings) : base(authorizationCode, settings)
	{
		// This runs after base(...), so it replaces any scope the base constructor set for this
		// Box request.
		Scope = null;
	}

	public override string GetRequestBaseUri() => OAuth2Helper.BoxTokenUri;
}
