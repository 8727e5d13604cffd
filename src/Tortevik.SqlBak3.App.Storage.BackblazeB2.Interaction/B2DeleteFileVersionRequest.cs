/*
 * Request for deleting one file version, sent by POST with the token held by the base class. Its
 * JSON-named members carry the file name, id and governance flag.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-delete-file-version
internal class B2DeleteFileVersionRequest : B2RequestBase
{
    public B2DeleteFileVersionRequest(string uri, string authorizationToken,
        string fileName, string fileId)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        FileName = fileName;
        FileId = fileId;
    }

    [JsonPropertyName("fileName")]
    public string FileName { get; }

    [JsonPropertyName("fileId")]
    public string FileId { get; }

    /// <summary>
    /// Defaults to false and is the only member here that can be set after construction.
    /// </summary>
    [JsonPropertyName("bypassGovernance")]
    public bool BypassGovernance { get; set; }
}
