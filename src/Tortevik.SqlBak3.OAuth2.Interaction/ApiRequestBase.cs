/*
 * Base for authenticated API calls: it builds the Authorization header from a token type and
 * access token, for example "Bearer" plus the token, and keeps it out of JSON.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal abstract class ApiRequestBase : RequestBase
{
	protected ApiRequestBase(string tokenType, string accessToken, HttpMethod httpMethod) : base(httpMethod)
	{
		Authorization = new AuthenticationHeaderValue(tokenType, accessToken);
	}

	[RestRequestData("Authorization", RestRequestDataAttribute.PlacementEnum.Header), JsonIgnore]
	public AuthenticationHeaderValue Authorization { get; }
}
