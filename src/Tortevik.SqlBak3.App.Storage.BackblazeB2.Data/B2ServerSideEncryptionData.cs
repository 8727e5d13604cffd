/*
 * Deserialization shape for a bucket's default server-side encryption. It holds a flag for whether
 * the client may read the setting, and a value whose algorithm and mode strings may each be null.
 */
using System.Text.Json.Serialization;
// ReSharper disable ClassCanBeSealed.Local
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

// https://www.backblaze.com/apidocs/b2-list-buckets
internal class B2ServerSideEncryptionData
{
    [JsonPropertyName("isClientAuthorizedToRead")]
    public bool IsClientAuthorizedToRead { get; set; }

    /// <summary>
    /// Null-forgiving default; stays null when the JSON omits value.
    /// </summary>
    [JsonPropertyName("value")]
    public ServerSideEncryptionData Value { get; set; } = null!;

    internal class ServerSideEncryptionData
    {
        [JsonPropertyName("algorithm")]
        public string? Algorithm { get; set; }

        [JsonPropertyName("mode")]
        public string? Mode { get; set; }
    }
}
