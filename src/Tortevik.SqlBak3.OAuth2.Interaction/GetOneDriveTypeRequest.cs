/*
 * Bearer GET to Microsoft Graph for the signed-in user's drive, with $select trimming the reply to
 * the driveType property read by GetOneDriveTypeResponseData.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Tortevik.Rest;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetOneDriveTypeRequest : ApiRequestBase
{
	public GetOneDriveTypeRequest(string accessToken) : base("Bearer", accessToken, HttpMethod.Get)
	{
		Select = "driveType";
	}

	[RestRequestData("$select", RestRequestDataAttribute.PlacementEnum.QueryParam), JsonIgnore]
	public string Select { get; init; }

	public override string GetRequestBaseUri() => "https://graph.microsoft.com/v1.0/me/drive";
}
