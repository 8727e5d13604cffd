/*
 * Base for token endpoint requests: it copies client id, secret, scope and redirect URI from the
 * settings into form body fields and sends them as a POST with a form-urlencoded body.
 */
using System.Net.Http;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal abstract class AccessTokenRequestBase : RequestBase
{
	protected AccessTokenRequestBase(string grandType, OAuth2Settings settings) : base(HttpMethod.Post)
	{
		// Values are copied at construction, so later changes to the settings object do not reach
		// this request; subclasses overwrite them after this constructor runs.
		GrantType    = grandType;
		ClientId     = settings.ClientId;
		ClientSecret = settings.ClientSecret;
		Scope        = settings.Scope;
		RedirectUri  = settings.RedirectUri;
	}

	internal const string GrantTypeAuthorizationCode = "authorization_code";

	internal const string GrandTypeRefreshToken = "refresh_token";

	[RestRequestData("grant_type", RestRequestDataAttribute.PlacementEnum.Body)]
	public string GrantType { get; }

	[RestRequestData("client_id", RestRequestDataAttribute.PlacementEnum.Body)]
	public string? ClientId { get; set; }

	[RestRequestData("client_secret", RestRequestDataAttribute.PlacementEnum.Body)]
	public string? ClientSecret { get; set; }

	[RestRequestData("scope", RestRequestDataAttribute.PlacementEnum.Body)]
	public string? Scope { get; set; }

	[RestRequestData("redirect_uri", RestRequestDataAttribute.PlacementEnum.Body)]
	public string? RedirectUri { get; set; }

	protected override HttpContent? CreateContent() => CreateFormUrlEncodedContent();
}
