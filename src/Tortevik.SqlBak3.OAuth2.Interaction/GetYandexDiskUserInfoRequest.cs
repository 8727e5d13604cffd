/*
 * GET to the Yandex.Disk disk endpoint using the "OAuth" token scheme instead of Bearer, asking
 * through fields for the user block only.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetYandexDiskUserInfoRequest : ApiRequestBase
{
	public GetYandexDiskUserInfoRequest(string accessToken) : base("OAuth", accessToken, HttpMethod.Get)
	{
		Fields = "user";
	}

	[RestRequestData("fields", RestRequestDataAttribute.PlacementEnum.QueryParam), JsonIgnore]
	public string Fields { get; init; }

	public override string GetRequestBaseUri() => "https://cloud-api.yandex.net/v1/disk";
}
