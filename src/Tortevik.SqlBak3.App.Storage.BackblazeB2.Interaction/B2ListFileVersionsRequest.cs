/*
 * Adds StartFileId to the file-names request body so that file-version listing can resume together
 * with StartFileName. The bucket, the paging fields and the POST method come from the base.
 */
using System.Text.Json.Serialization;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-list-file-versions
internal class B2ListFileVersionsRequest : B2ListFileNamesRequest
{
    public B2ListFileVersionsRequest(string uri, string authorizationToken, string bucketId)
        : base(uri, authorizationToken, bucketId)
    {
    }

    [JsonPropertyName("startFileId")]
    public string? StartFileId { get; init; }
}
