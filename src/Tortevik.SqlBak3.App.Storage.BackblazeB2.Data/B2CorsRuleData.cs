/*
 * Deserialization shape for one CORS rule in a bucket's corsRules list. The origin, operation and
 * header lists are plain string sequences, left null when absent from the JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

// https://www.backblaze.com/apidocs/b2-list-buckets
internal class B2CorsRuleData
{
    [JsonPropertyName("corsRuleName")]
    public string CorsRuleName { get; init; } = null!;

    [JsonPropertyName("allowedOrigins")]
    public IEnumerable<string> AllowedOrigins { get; init; } = null!;

    [JsonPropertyName("allowedOperations")]
    public IEnumerable<string> AllowedOperations { get; init; } = null!;

    [JsonPropertyName("allowedHeaders")]
    public IEnumerable<string> AllowedHeaders { get; init; } = null!;

    [JsonPropertyName("exposeHeaders")]
    public IEnumerable<string> ExposeHeaders { get; init; } = null!;

    /// <summary>
    /// Unsigned, so a negative number in the JSON makes deserialization throw instead of wrapping.
    /// </summary>
    [JsonPropertyName("maxAgeSeconds")]
    public uint MaxAgeSeconds { get; init; }
}
