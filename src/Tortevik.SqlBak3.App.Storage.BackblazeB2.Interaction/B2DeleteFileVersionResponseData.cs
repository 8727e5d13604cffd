/*
 * Deserialization shape for the reply to a file-version delete, carrying a file name and id; both
 * stay null when absent from the JSON.
 */
using System.Text.Json.Serialization;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-delete-file-version
internal class B2DeleteFileVersionResponseData
{
    [JsonPropertyName("fileName")]
    public string FileName { get; init; } = null!;

    [JsonPropertyName("fileId")]
    public string FileId { get; init; } = null!;
}
