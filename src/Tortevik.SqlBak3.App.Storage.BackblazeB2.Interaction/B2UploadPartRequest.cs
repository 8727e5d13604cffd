/*
 * Describes the upload of one large-file part. The part number and SHA-1 are tagged with X-Bz
 * header names, and no JSON body is built here.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Tortevik.Rest;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-upload-part
internal class B2UploadPartRequest : B2RequestBase
{
    public B2UploadPartRequest(string uri, string authorizationToken,
        int partNumber, string partSha1)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        // Stored without checks; the reply type reads the part number back as ushort, not int.
        PartNumber = partNumber;
        PartSha1 = partSha1;
    }

    [JsonIgnore]
    [RestRequestData("X-Bz-Part-Number")]
    public int PartNumber { get; }

    [JsonIgnore]
    [RestRequestData("X-Bz-Content-Sha1")]
    public string PartSha1 { get; }

    /// <summary>
    /// Replaces the base JSON body with null, since every member is JsonIgnore.
    /// </summary>
    protected override HttpContent? CreateContent() => null;
}
