/*
 * Asks for an address for uploading parts of one large file. The file id is the only JSON member
 * and names a large file begun with a start request.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-get-upload-part-url
internal class B2GetUploadPartUrlRequest : B2RequestBase
{
    public B2GetUploadPartUrlRequest(string uri, string authorizationToken,
        string fileId)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        FileId = fileId;
    }

    [JsonPropertyName("fileId")]
    public string FileId { get; }
}
