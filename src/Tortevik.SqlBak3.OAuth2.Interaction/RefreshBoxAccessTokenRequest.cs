namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class RefreshBoxAccessTokenRequest : RefreshAccessTokenRequestBase
{
	public RefreshBoxAccessTokenRequest(string refreshToken, OAuth2Settings settings) : base(refreshToken, settings)
	{
		// These run after base(...), so they replace any values the base constructor set for this
		// Box refresh.
		Scope       = null;
		RedirectUri = null;
	}

	public override string GetRequestBaseUri() => OAuth2Helper.BoxTokenUri;
}
