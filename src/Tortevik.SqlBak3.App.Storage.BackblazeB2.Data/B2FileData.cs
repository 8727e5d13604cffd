/*
 * Describes one stored file as returned by upload, listing, info and large-file replies, several
 * of which derive from it without adding members. It also gathers the string constants for
 * file-info keys, X-Bz headers, SHA-1 placeholders, content type and action values. Each header
 * constant is a prefix joined to a key; for example, FileInfoHeaderPrefix plus
 * SrcCreatedMillisFileInfo equals SrcCreatedMillisFileInfoHeader.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Tortevik.Utils;
// ReSharper disable ClassCanBeSealed.Local
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable MemberCanBePrivate.Local

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

// https://www.backblaze.com/apidocs/b2-upload-file
internal class B2FileData
{
    /// <summary>
    /// Source timestamps in milliseconds. The upload request repeats the header forms as literal
    /// strings, so a rename has to be made in each place.
    /// </summary>
    public const string SrcCreatedMillisFileInfo = "src_created_millis";
    public const string SrcLastModifiedMillisFileInfo = "src_last_modified_millis";

    public const string LargeFileSha1FileInfo = "large_file_sha1";

    /// <summary>
    /// Placeholder values for the SHA-1 field or header, used in place of a hex digest.
    /// </summary>
    public const string Sha1DoNotVerify = "do_not_verify";
    public const string Sha1None = "none";

    /// <summary>
    /// The same literal the start-large-file request falls back to when no content type is given.
    /// </summary>
    public const string ContentTypeAuto = "b2/x-auto";

    public const string HeaderPrefix = "X-Bz-";
    public const string FileInfoHeaderPrefix = "X-Bz-Info-";

    public const string SrcCreatedMillisFileInfoHeader = "X-Bz-Info-src_created_millis";
    public const string SrcLastModifiedMillisFileInfoHeader = "X-Bz-Info-src_last_modified_millis";

    public const string FileNameHeader = "X-Bz-File-Name";
    public const string ContentSha1Header = "X-Bz-Content-Sha1";

    public const string PartNumberHeader = "X-Bz-Part-Number";

    /// <summary>
    /// IsFile and IsDirectory compare Action against the first two case-insensitively; start and
    /// hide have no such helper.
    /// </summary>
    public const string UploadAction = "upload";
    public const string FolderAction = "folder";
    public const string StartAction = "start";
    public const string HideAction = "hide";

    [JsonPropertyName("accountId")]
    public string? AccountId { get; init; }

    [JsonPropertyName("action")]
    public string? Action { get; init; }

    [JsonPropertyName("bucketId")]
    public string? BucketId { get; init; }

    /// <summary>
    /// Mapped from contentLength as a 64-bit count, so sizes above 2 GiB fit.
    /// </summary>
    [JsonPropertyName("contentLength")]
    public long Length { get; init; }

    [JsonPropertyName("contentSha1")]
    public string? Sha1 { get; init; }

    [JsonPropertyName("contentMd5")]
    public string? Md5 { get; init; }

    [JsonPropertyName("contentType")]
    public string? ContentType { get; init; }

    [JsonPropertyName("fileId")]
    public string FileId { get; init; } = null!;

    [JsonPropertyName("fileName")]
    public string FileName { get; init; } = null!;

    /// <summary>
    /// Null when the reply carries no fileInfo object.
    /// </summary>
    [JsonPropertyName("fileInfo")]
    public IDictionary<string, string>? FileInfo { get; init; }

    [JsonPropertyName("uploadTimestamp")]
    public long UploadTimestamp { get; init; }

    /// <summary>
    /// Unlike the other JSON members, this one has a public setter.
    /// </summary>
    [JsonPropertyName("fileRetention")]
    public B2FileLockConfigurationData.RetentionData? FileRetention { get; set; }

    /// <summary>
    /// Both checks are false when Action is null or any other value, such as start or hide;
    /// "UPLOAD" still counts as a file.
    /// </summary>
    public bool IsFile => string.Equals(Action, UploadAction, StringComparison.InvariantCultureIgnoreCase);
    public bool IsDirectory => string.Equals(Action, FolderAction, StringComparison.InvariantCultureIgnoreCase);
}
