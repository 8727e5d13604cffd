/*
 * Bearer-authorized POST to the Dropbox current-account endpoint; it adds no query or body fields
 * of its own.
 */
using System.Net.Http;

namespace Tortevik.SqlBak3.OAuth2.Interaction;

internal class GetDropboxUserInfoRequest : ApiRequestBase
{
	public GetDropboxUserInfoRequest(string accessToken) : base("Bearer", accessToken, HttpMethod.Post)
	{
	}

	public override string GetRequestBaseUri() => "https://api.dropboxapi.com/2/users/get_current_account";
}
