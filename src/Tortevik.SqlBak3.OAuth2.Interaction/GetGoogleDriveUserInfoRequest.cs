/*
 * Bearer GET to the Google Drive about endpoint, with the fields query parameter limiting the
 * reply to the user's display name, email address and permission id.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetGoogleDriveUserInfoRequest : ApiRequestBase
{
	public GetGoogleDriveUserInfoRequest(string accessToken) : base("Bearer", accessToken, HttpMethod.Get)
	{
		Fields = "user(displayName,emailAddress,permissionId)";
	}

	[RestRequestData("fields", RestRequestDataAttribute.PlacementEnum.QueryParam), JsonIgnore]
	public string Fields { get; init; }

	public override string GetRequestBaseUri() => "https://www.googleapis.com/drive/v3/about";
}
