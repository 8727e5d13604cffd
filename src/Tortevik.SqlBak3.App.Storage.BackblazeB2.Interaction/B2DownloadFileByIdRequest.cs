/*
 * Builds a ranged download by file id. The id has a JSON name, while the byte range is excluded
 * from JSON and tagged with the name Range for the Tortevik.Rest layer.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using Tortevik.Rest;
// ReSharper disable ConvertToPrimaryConstructor

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-download-file-by-id
internal class B2DownloadFileByIdRequest : B2RequestBase
{
    public B2DownloadFileByIdRequest(string uri, string authorizationToken,
        string fileId, long rangeFrom, long rangeTo)
        : base(uri, HttpMethod.Post, authorizationToken)
    {
        FileId = fileId;

        // RangeHeaderValue bounds are inclusive, so 0 and 1023 ask for the first 1024 bytes. Its
        // constructor throws when either bound is negative or from is greater than to.
        Range = new RangeHeaderValue(rangeFrom, rangeTo);
    }

    [JsonPropertyName("fileId")]
    public string FileId { get; }

    [JsonIgnore]
    [RestRequestData("Range")]
    public RangeHeaderValue Range { get; }
}
