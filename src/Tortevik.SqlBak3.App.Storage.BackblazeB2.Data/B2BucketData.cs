/*
 * Deserialization shape for one bucket in a bucket listing, nesting the CORS, file-lock,
 * encryption and lifecycle shapes from this namespace. Reference-type members use null-forgiving
 * defaults, so a member missing from the JSON stays null despite its non-nullable type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

// https://www.backblaze.com/apidocs/b2-list-buckets
internal class B2BucketData
{
    [JsonPropertyName("accountId")]
    public string AccountId { get; init; } = null!;

    [JsonPropertyName("bucketId")]
    public string BucketId { get; init; } = null!;

    [JsonPropertyName("bucketName")]
    public string BucketName { get; init; } = null!;

    [JsonPropertyName("bucketType")]
    public string BucketType { get; init; } = null!;

    /// <summary>
    /// Read as string-to-string pairs; a non-string JSON value in bucketInfo makes deserialization
    /// fail.
    /// </summary>
    [JsonPropertyName("bucketInfo")]
    public IDictionary<string, string> BucketInfo { get; init; } = null!;

    [JsonPropertyName("corsRules")]
    public IEnumerable<B2CorsRuleData> CorsRules { get; init; } = null!;

    [JsonPropertyName("fileLockConfiguration")]
    public B2FileLockConfigurationData FileLockConfiguration { get; init; } = null!;

    [JsonPropertyName("defaultServerSideEncryption")]
    public B2ServerSideEncryptionData DefaultServerSideEncryption { get; init; } = null!;

    [JsonPropertyName("lifecycleRules")]
    public IEnumerable<B2LifecycleRuleData> LifecycleRules { get; init; } = null!;

    /// <summary>
    /// Read as a 64-bit number; nothing here compares or changes it.
    /// </summary>
    [JsonPropertyName("revision")]
    public long Revision { get; init; }
}
