/*
 * Deserialization shapes for a bucket's file-lock settings. An outer wrapper holds a
 * read-permission flag and a value; the value's default retention holds a mode and a period of
 * duration and unit. RetentionData is also the type of a single file's retention in the file
 * shape.
 */
using System.Text.Json.Serialization;
// ReSharper disable ClassCanBeSealed.Local
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

// https://www.backblaze.com/apidocs/b2-list-buckets
internal class B2FileLockConfigurationData
{
    [JsonPropertyName("isClientAuthorizedToRead")]
    public bool IsClientAuthorizedToRead { get; init; }

    /// <summary>
    /// Null-forgiving default; stays null when the JSON has no value member.
    /// </summary>
    [JsonPropertyName("value")]
    public FileLockConfigurationData Value { get; init; } = null!;

    internal class RetentionPeriodData
    {
        [JsonPropertyName("duration")]
        public int Duration { get; set; }

        [JsonPropertyName("unit")]
        public string Unit { get; set; } = null!;
    }

    internal class RetentionData
    {
        [JsonPropertyName("mode")]
        public string? Mode { get; set; }

        [JsonPropertyName("period")]
        public RetentionPeriodData? Period { get; set; }
    }

    internal class FileLockConfigurationData
    {
        [JsonPropertyName("isFileLockEnabled")]
        public bool IsFileLockEnabled { get; set; }

        [JsonPropertyName("defaultRetention")]
        public RetentionData? DefaultRetention { get; set; }
    }
}
