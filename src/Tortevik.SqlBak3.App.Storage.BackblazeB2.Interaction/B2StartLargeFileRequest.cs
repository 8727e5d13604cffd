/*
 * Request that opens a large-file upload in a bucket under a given name. Its JSON body holds the
 * bucket id, file name, a content type and optional file info.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using Tortevik.Utils;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-start-large-file
internal class B2StartLargeFileRequest : B2RequestBase
{
    public B2StartLargeFileRequest(string uri, string authorizationToken,
        string bucketId, string fileName, string? contentType = null)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        BucketId = bucketId;
        FileName = fileName;
        // The argument passes through NotNullOrWhiteSpace with the literal b2/x-auto. That literal
        // equals B2FileData.ContentTypeAuto but is written separately, so changing one does not
        // change the other.
        ContentType = contentType.NotNullOrWhiteSpace("b2/x-auto");
    }

    [JsonPropertyName("bucketId")]
    public string BucketId { get; }

    [JsonPropertyName("fileName")]
    public string FileName { get; }

    [JsonPropertyName("contentType")]
    public string ContentType { get; }

    [JsonPropertyName("fileInfo")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IDictionary<string, string>? FileInfo { get; set; }
}
