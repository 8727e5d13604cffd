/*
 * Deserialization target for the reply to a cancel-large-file call, mapping the JSON fields
 * fileId, accountId, bucketId and fileName onto init-only properties.
 */
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;

internal class B2CancelLargeFileResponseData
{
	[JsonPropertyName("fileId")]
	public string FileId { get; init; }

	[JsonPropertyName("accountId")]
	public string AccountId { get; init; }

	[JsonPropertyName("bucketId")]
	public string BucketId { get; init; }

	[JsonPropertyName("fileName")]
	public string FileName { get; init; }
}
