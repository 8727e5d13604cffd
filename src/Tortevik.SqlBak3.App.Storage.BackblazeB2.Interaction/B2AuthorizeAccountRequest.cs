/*
 * Builds the GET request that authorizes an account, sending the key id and key as an HTTP Basic
 * credential.
 */
using System.Net.Http;
using System.Net.Http.Headers;

#nullable enable

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

internal class B2AuthorizeAccountRequest : B2RequestBase
{
	private static string CreateAuthorizationToken(string accessKeyId, string accessKey)
	{
		// The parts are joined with a colon, then UTF-8 and Base64 encoded: "ab" and "cd" give
		// "YWI6Y2Q=", so the header reads "Basic YWI6Y2Q=".
		var authorizationToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(accessKeyId + ":" + accessKey));
		var authenticationHeaderValueString = new AuthenticationHeaderValue("Basic", authorizationToken).ToString();

		return authenticationHeaderValueString;
	}

	public B2AuthorizeAccountRequest(string url, string accessKeyId, string accessKey) : base(url, HttpMethod.Get, CreateAuthorizationToken(accessKeyId, accessKey))
	{
	}
}
