/*
 * Token request for the authorization-code grant, adding the received code as the "code" body
 * field beside the shared client fields.
 */
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal abstract class GetAccessTokenRequestBase : AccessTokenRequestBase
{
	protected GetAccessTokenRequestBase(string authorizationCode, OAuth2Settings settings) : base(GrantTypeAuthorizationCode, settings)
	{
		AuthorizationCode = authorizationCode;
	}

	[RestRequestData("code", RestRequestDataAttribute.PlacementEnum.Body)]
	public string AuthorizationCode { get; }
}
