/*
 * Deserialization shape for an error body: HTTP status, code string and message.
 */
using System.Net;
using System.Text.Json.Serialization;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

internal class B2ErrorData
{
    [JsonPropertyName("status")]
    public HttpStatusCode StatusCode { get; set; }

    [JsonPropertyName("code")]
    public string? ErrorCode { get; init; }

    [JsonIgnore]
    public string? ErrorCodeLowCase => ErrorCode?.ToLowerInvariant();

    [JsonPropertyName("message")]
    public string? ErrorMessage { get; init; }
}
