/*
 * Deserialized reply to a part upload, giving the file id, part number, length and SHA-1 of that
 * part. The SHA-1 is the same kind of value the finish request's partSha1Array holds.
 */
using System.Text.Json.Serialization;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-upload-part
internal class B2UploadPartResponseData
{
    [JsonPropertyName("fileId")]
    public string FileId { get; init; } = null!;

    [JsonPropertyName("partNumber")]
    public ushort PartNumber { get; init; }

    [JsonPropertyName("contentLength")]
    public long ContentLength { get; init; }

    [JsonPropertyName("contentSha1")]
    public string ContentSha1 { get; init; } = null!;
}
