/*
 * Request for one file's metadata, identified only by its id, sent by POST with fileId as the
 * single JSON member.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-get-file-info
internal class B2GetFileInfoRequest : B2RequestBase
{
    public B2GetFileInfoRequest(string uri, string authorizationToken, string fileId)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        FileId = fileId;
    }

    [JsonPropertyName("fileId")]
    public string FileId { get; }
}
