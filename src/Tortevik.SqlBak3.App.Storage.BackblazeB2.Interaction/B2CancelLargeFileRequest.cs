/*
 * POST request that cancels a large file, with the file id carried under the JSON name "fileId"
 * next to the given authorization token.
 */
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

internal class B2CancelLargeFileRequest : B2RequestBase
{
	public B2CancelLargeFileRequest(string uri, string authorizationToken, string fileId) : base (uri, HttpMethod.Post, authorizationToken)
	{
		FileId = fileId;
	}

	[JsonPropertyName("fileId")]
	public string FileId { get; }
}
