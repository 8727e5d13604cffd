/*
 * Body of a B2 list-file-names call for one bucket, sent as POST with the authorization token.
 * StartFileName and MaxFileCount page through the names, and Prefix and Delimiter filter them.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-list-file-names
internal class B2ListFileNamesRequest : B2RequestBase
{
    public B2ListFileNamesRequest(string uri, string authorizationToken, string bucketId)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        BucketId = bucketId;
    }

    [JsonPropertyName("bucketId")]
    public string BucketId { get; }

    /// <summary>
    /// Name to resume listing from, such as the next file name that a previous page returned.
    /// </summary>
    [JsonPropertyName("startFileName")]
    public string? StartFileName { get; init; }

    [JsonPropertyName("maxFileCount")]
    public int? MaxFileCount { get; init; }

    [JsonPropertyName("prefix")]
    public string? Prefix { get; init; }

    [JsonPropertyName("delimiter")]
    public string? Delimiter { get; init; }
}
