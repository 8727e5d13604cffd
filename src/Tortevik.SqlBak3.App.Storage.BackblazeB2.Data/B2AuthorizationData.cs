/*
 * Holds the account authorization read from JSON by System.Text.Json. It also derives the part
 * size for large-file uploads and records when this object was built. The nested type carries the
 * restrictions listed under "allowed".
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
// ReSharper disable ClassCanBeSealed.Local
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

// https://www.backblaze.com/apidocs/b2-authorize-account
internal class B2AuthorizationData
{
    /// <summary>
    /// The field initializer runs when deserialization constructs the object, so this is the local
    /// UTC time the reply was parsed, not a time sent by the server.
    /// </summary>
    private readonly DateTime _createdAt = DateTime.UtcNow;

    [JsonPropertyName("accountId")]
    public string AccountId { get; init; } = null!;

    [JsonPropertyName("authorizationToken")]
    public string AuthorizationToken { get; init; } = null!;

    [JsonPropertyName("apiUrl")]
    public string ApiUrl { get; init; } = null!;

    [JsonPropertyName("downloadUrl")]
    public string DownloadUrl { get; init; } = null!;

    [JsonPropertyName("recommendedPartSize")]
    public int RecommendedPartSize { get; init; }

    [JsonPropertyName("absoluteMinimumPartSize")]
    public int AbsoluteMinimumPartSize { get; init; }

    [JsonPropertyName("allowed")]
    public AllowedData Allowed { get; init; } = null!;

    public DateTime CreatedAt => _createdAt;

    /// <summary>
    /// A quarter of the recommended size, but never below the absolute minimum, using integer
    /// division. With recommended 100,000,000 and minimum 5,000,000 the result is 25,000,000. With
    /// recommended 8,000,000 the quarter is 2,000,000, so the minimum of 5,000,000 wins.
    /// </summary>
    public int UploadPartSize => Math.Max(AbsoluteMinimumPartSize, RecommendedPartSize / 4);

    public class AllowedData
    {
        [JsonPropertyName("bucketId")]
        public string? BucketId { get; init; }

        [JsonPropertyName("bucketName")]
        public string? BucketName { get; init; }

        [JsonPropertyName("namePrefix")]
        public string? NamePrefix { get; init; }

        [JsonPropertyName("capabilities")]
        public IEnumerable<string> Capabilities { get; init; } = null!; // many of https://www.backblaze.com/apidocs/
    }
}
