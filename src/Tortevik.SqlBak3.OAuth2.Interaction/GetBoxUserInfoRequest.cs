/*
 * GET request to the Box current-user endpoint with a Bearer token, asking through the fields
 * query parameter only for login, id and name.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetBoxUserInfoRequest : ApiRequestBase
{
	public GetBoxUserInfoRequest(string accessToken) : base("Bearer", accessToken, HttpMethod.Get)
	{
		Fields = "login,id,name";
	}

	[RestRequestData("fields", RestRequestDataAttribute.PlacementEnum.QueryParam), JsonIgnore]
	public string Fields { get; init; }

	public override string GetRequestBaseUri() => "https://api.box.com/2.0/users/me";
}
