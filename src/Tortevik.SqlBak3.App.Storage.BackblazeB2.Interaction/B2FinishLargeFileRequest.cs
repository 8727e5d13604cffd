/*
 * Request that completes a large-file upload, sending the file id together with one SHA-1 string
 * per uploaded part.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-finish-large-file
internal class B2FinishLargeFileRequest : B2RequestBase
{
    public B2FinishLargeFileRequest(string uri, string authorizationToken,
        string fileId, IEnumerable<string> partSha1Array)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        FileId = fileId;
        // The sequence reference is stored as given and enumerated only when the body is built, so
        // a lazy sequence is evaluated at that time.
        PartSha1Array = partSha1Array;
    }

    [JsonPropertyName("fileId")]
    public string FileId { get; }

    [JsonPropertyName("partSha1Array")]
    public IEnumerable<string> PartSha1Array { get; }
}
