/*
 * Builds the HttpRequestMessage for each Backblaze B2 native API call this handler uses: listing
 * names, listing versions, deleting a version, getting an upload URL, and starting, finishing or
 * cancelling a large file. Each builder follows the same path. It awaits the authorization data,
 * then awaits the bucket id when the call is scoped to a bucket. It joins the account's ApiUrl,
 * ApiVersionUrl and the operation name into an absolute URI, fills a request object with the token
 * and arguments, and lets that object produce the message. Nothing is sent here; callers send the
 * returned message.
 */
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;
using Tortevik.SqlBak3.App.Storage.Common;
using System.Security.Cryptography;
using System.Text.Json;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;

public sealed partial class BackblazeB2ObjectsHandler : HttpBasedStorageObjectsHandler
{
    /// <summary>
    /// Returns a request for one page of current file names. Pass a null startFileName for the
    /// first page, and the next file name reported by the previous response for later pages; prefix
    /// narrows the listing.
    /// </summary>
    private async Task<HttpRequestMessage> CreateListFileNamesRequestMessageAsync(CancellationToken cancellationToken, string? prefix, string? startFileName)
    {
        B2AuthorizationData authorizationData = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

        string bucketId = await GetBucketIdAsync(cancellationToken).ConfigureAwait(false);

        // The URI and the token both come from the same fetched authorization data, so the token
        // always matches the API host it is sent to.
        string uri = BuildUri(authorizationData.ApiUrl, ApiVersionUrl, "b2_list_file_names").AbsoluteUri;

        B2ListFileNamesRequest b2ListFileNamesRequest = new(uri, authorizationData.AuthorizationToken, bucketId)
        {
            MaxFileCount = 512,
            Prefix = prefix,
            StartFileName = startFileName,
            Delimiter = '/'.ToString()
        };

        return b2ListFileNamesRequest.CreateRequestMessage();
    }

    /// <summary>
    /// Works like the name listing but returns every version. Paging needs both startFileName and
    /// startFileId from the previous page, because many versions can share one name.
    /// </summary>
    private async Task<HttpRequestMessage> CreateListFileVersionsRequestMessageAsync(CancellationToken cancellationToken, string? prefix, string? startFileName, string? startFileId)
    {
        B2AuthorizationData authorizationData = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

        string bucketId = await GetBucketIdAsync(cancellationToken).ConfigureAwait(false);

        string uri = BuildUri(authorizationData.ApiUrl, ApiVersionUrl, "b2_list_file_versions").AbsoluteUri;

        B2ListFileVersionsRequest b2ListFileVersionsRequest = new(uri, authorizationData.AuthorizationToken, bucketId)
        {
            MaxFileCount = 512,
            Prefix = prefix,
            StartFileName = startFileName,
            StartFileId = startFileId,
            Delimiter = '/'.ToString()
        };

        return b2ListFileVersionsRequest.CreateRequestMessage();
    }

    /// <summary>
    /// Deleting a version needs no bucket id, only the exact name and id pair of that version.
    /// </summary>
    private async Task<HttpRequestMessage> CreateDeleteFileVersionRequestMessageAsync(CancellationToken cancellationToken, string fileName, string fileId)
    {
        B2AuthorizationData authorizationData = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

        string uri = BuildUri(authorizationData.ApiUrl, ApiVersionUrl, "b2_delete_file_version").AbsoluteUri;

        B2DeleteFileVersionRequest b2DeleteFileVersionRequest = new(uri, authorizationData.AuthorizationToken, fileName, fileId);

        return b2DeleteFileVersionRequest.CreateRequestMessage();
    }

    /// <summary>
    /// The upload URL belongs to a bucket, which is why this builder looks up the bucket id.
    /// </summary>
    private async Task<HttpRequestMessage> CreateGetUploadUrlRequestMessageAsync(CancellationToken cancellationToken)
    {
        B2AuthorizationData authorizationData = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

        string bucketId = await GetBucketIdAsync(cancellationToken).ConfigureAwait(false);

        string uri = BuildUri(authorizationData.ApiUrl, ApiVersionUrl, "b2_get_upload_url").AbsoluteUri;

        B2GetUploadUrlRequest b2GetUploadUrlRequest = new(uri, authorizationData.AuthorizationToken, bucketId);

        return b2GetUploadUrlRequest.CreateRequestMessage();
    }

    private async Task<HttpRequestMessage> CreateStartLargeFileRequestMessageAsync(CancellationToken cancellationToken, string fileName, IDictionary<string, string>? fileInfo)
    {
        B2AuthorizationData authorizationData = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

        string bucketId = await GetBucketIdAsync(cancellationToken).ConfigureAwait(false);

        string uri = BuildUri(authorizationData.ApiUrl, ApiVersionUrl, "b2_start_large_file").AbsoluteUri;

        // contentType is passed as null, so the only caller-supplied metadata is fileInfo, which
        // may itself be null.
        B2StartLargeFileRequest b2StartLargeFileRequest = new(uri, authorizationData.AuthorizationToken, bucketId, fileName, contentType: null)
        {
            FileInfo = fileInfo
        };

        return b2StartLargeFileRequest.CreateRequestMessage();
    }

    /// <summary>
    /// partSha1Array is passed through unchanged, so the caller must supply one SHA-1 per uploaded
    /// part, in part-number order, for the finish call to assemble the file.
    /// </summary>
    private async Task<HttpRequestMessage> CreateFinishLargeFileRequestMessageAsync(CancellationToken cancellationToken, string fileId, IEnumerable<string> partSha1Array)
    {
        B2AuthorizationData authorizationData = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

        string uri = BuildUri(authorizationData.ApiUrl, ApiVersionUrl, "b2_finish_large_file").AbsoluteUri;

        B2FinishLargeFileRequest b2FinishLargeFileRequest = new(uri, authorizationData.AuthorizationToken, fileId, partSha1Array);

        return b2FinishLargeFileRequest.CreateRequestMessage();
    }

    /// <summary>
    /// Cancelling needs only the fileId returned when the large file was started, and it discards
    /// the parts uploaded so far.
    /// </summary>
    private async Task<HttpRequestMessage> CreateCancelLargeFileRequestMessageAsync(CancellationToken cancellationToken, string fileId)
    {
        B2AuthorizationData authorizationData = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

        string uri = BuildUri(authorizationData.ApiUrl, ApiVersionUrl, "b2_cancel_large_file").AbsoluteUri;

        B2CancelLargeFileRequest b2CancelLargeFileRequest = new(uri, authorizationData.AuthorizationToken, fileId);

        return b2CancelLargeFileRequest.CreateRequestMessage();
    }
}
