/*
 * Body of a B2 list-buckets call, sent as POST with the authorization token. The account ID is
 * required, and BucketName, when set, narrows the answer to that bucket.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-list-buckets
internal class B2ListBucketsRequest : B2RequestBase
{
    public B2ListBucketsRequest(string uri, string accountId, string authorizationToken)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        AccountId = accountId;
    }

    [JsonPropertyName("accountId")]
    public string AccountId { get; }

    [JsonPropertyName("bucketName")]
    public string? BucketName { get; init; }
}
