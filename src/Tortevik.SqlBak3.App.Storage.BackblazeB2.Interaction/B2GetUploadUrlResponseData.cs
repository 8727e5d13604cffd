/*
 * Deserialized reply with an upload address and its authorization token for the named bucket.
 * Unlike the part-upload reply it is keyed by bucket id, not file id, and each member stays null
 * when missing.
 */
using System.Text.Json.Serialization;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-get-upload-url
internal class B2GetUploadUrlResponseData
{
    [JsonPropertyName("bucketId")]
    public string BucketId { get; init; } = null!;

    [JsonPropertyName("uploadUrl")]
    public string UploadUrl { get; init; } = null!;

    [JsonPropertyName("authorizationToken")]
    public string AuthorizationToken { get; init; } = null!;
}
