namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class RefreshYandexDiskAccessTokenRequest : RefreshAccessTokenRequestBase
{
	public RefreshYandexDiskAccessTokenRequest(string refreshToken, OAuth2Settings settings) : base(refreshToken, settings)
	{
		// These run after base(...), so they replace any values the base constructor set for this
		// Yandex Disk refresh.
		Scope       = null;
		RedirectUri = null;
	}

	public override string GetRequestBaseUri() => OAuth2Helper.YandexDiskTokenUri;
}
