/*
 * Deserialization shape for one lifecycle rule of a bucket, keyed by a file-name prefix.
 */
using System.Text.Json.Serialization;
// ReSharper disable ClassCanBeSealed.Local
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

// https://www.backblaze.com/apidocs/b2-list-buckets
internal class B2LifecycleRuleData
{
    [JsonPropertyName("fileNamePrefix")]
    public string FileNamePrefix { get; set; } = null!;

    /// <summary>
    /// Nullable unsigned day counts. A JSON null or a missing member leaves null, which is distinct
    /// from zero, and a negative number makes deserialization fail.
    /// </summary>
    [JsonPropertyName("daysFromHidingToDeleting")]
    public uint? DaysFromHidingToDeleting { get; set; }

    [JsonPropertyName("daysFromUploadingToHiding")]
    public uint? DaysFromUploadingToHiding { get; set; }
}
