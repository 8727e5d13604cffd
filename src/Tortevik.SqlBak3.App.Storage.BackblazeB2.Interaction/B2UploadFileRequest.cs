/*
 * Describes a whole-file upload whose metadata is not serialized as JSON. The name, SHA-1 and
 * optional source timestamps are tagged with X-Bz header names for the Tortevik.Rest layer, and no
 * body content is built here.
 */
using System;
using System.Net.Http;
using System.Text.Json.Serialization;
using Tortevik.Rest;
using Tortevik.Utils;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-upload-file
internal class B2UploadFileRequest : B2RequestBase
{
    public B2UploadFileRequest(string uri, string authorizationToken,
        string fileName, string fileSha1)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        FileName = fileName;
        FileSha1 = fileSha1;
    }

    [JsonIgnore]
    [RestRequestData("X-Bz-File-Name")]
    public string FileName { get; }

    [JsonIgnore]
    [RestRequestData("X-Bz-Content-Sha1")]
    public string FileSha1 { get; }

    /// <summary>
    /// ToUnixMilliseconds turns CreatedAt into a millisecond count; when CreatedAt is null this
    /// value is null too.
    /// </summary>
    [JsonIgnore]
    [RestRequestData("X-Bz-Info-src_created_millis")]
    public long? CreatedAtH => CreatedAt?.ToUnixMilliseconds();

    /// <summary>
    /// Plain timestamp that feeds CreatedAtH; only the derived value carries a tag.
    /// </summary>
    [JsonIgnore]
    public DateTime? CreatedAt { get; set; }

    [JsonIgnore]
    [RestRequestData("X-Bz-Info-src_last_modified_millis")]
    public long? ModifiedAtH => ModifiedAt?.ToUnixMilliseconds();

    [JsonIgnore]
    public DateTime? ModifiedAt { get; set; }

    /// <summary>
    /// Replaces the base JSON body with null; every member here is JsonIgnore, so there would be
    /// nothing to serialize anyway.
    /// </summary>
    protected override HttpContent? CreateContent() => null;
}
