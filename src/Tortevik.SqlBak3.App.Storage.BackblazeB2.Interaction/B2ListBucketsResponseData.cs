/*
 * Deserialized bucket listing held in a concrete List, so callers can index or count it directly;
 * null when the JSON has no buckets member.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

// https://www.backblaze.com/apidocs/b2-list-buckets
internal class B2ListBucketsResponseData
{
    [JsonPropertyName("buckets")]
    public List<B2BucketData> Buckets { get; init; } = null!;
}
