/*
 * Asks for an address for whole-file uploads into one bucket; the bucket id is the only member of
 * the JSON body.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-get-upload-url
internal class B2GetUploadUrlRequest : B2RequestBase
{
    public B2GetUploadUrlRequest(string uri, string authorizationToken, string bucketId)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        BucketId = bucketId;
    }

    [JsonPropertyName("bucketId")]
    public string BucketId { get; }
}
