/*
 * Wraps several Backblaze B2 native API calls for the storage handler: deleting a file version,
 * paging through file names, reading file info by id, getting a part upload URL and finishing a
 * large file. Each call sends a JSON POST to a path under the shared _requestUrlPrefix through
 * RequestAsync, handing it a lambda that builds the request. Errors are translated the same way in
 * every call. Cancellation and StorageException pass through unchanged, selected B2 error codes
 * become specific storage exceptions, and anything else is wrapped in StorageUnexpectedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Tortevik.Rest;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Settings;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.App.Storage.Common.Scratch;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;

public sealed partial class BackblazeB2ObjectsHandler : HttpBasedStorageObjectsHandler
{
	#region delete

	public async Task<B2DeleteFileVersionResponseData> DeleteAsync(string fileName, string fileId, CancellationToken cancellationToken)
	{
		try
		{
			// The anonymous object is serialized with camel-case names, so the body carries
			// fileName and fileId.
			return await RequestAsync<B2DeleteFileVersionResponseData>(() => Task.FromResult(new HttpRequestMessage(HttpMethod.Post, $"{_requestUrlPrefix}/b2_delete_file_version") { Content = new { fileName, fileId }.ToJsonContent(new WriteJsonOptions() { WriteCamelCase = true }) }), cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			// Cancellation is rethrown as-is so callers see it as cancellation rather than as a
			// storage failure.
			if (ex.IsCancellationException(cancellationToken))
				throw;
			// Exceptions already translated into the storage hierarchy are rethrown without
			// wrapping them again.
			if (ex is StorageException)
				throw;
			if(ex is BackblazeB2Exception b2Exception)
			{
				switch(b2Exception.ErrorCodeLowCase)
				{
					case "unauthorized":
						throw CreateUnauthorizedRequestException("b2_delete_file_version", ex);
					// The error is reported by the file name the caller passed.
					case "file_not_present":
						throw CreateFileNotFoundException(fileName, ex);
				}
			}
			// B2 error codes not matched by the switch also end up here.
			throw new StorageUnexpectedException(ex);
		}
	}

	#endregion

	#region files enumeration

	public async IAsyncEnumerable<StorageObject> GetFileSystemObjectsAsync(string absolutePath, string? draftMask, StorageObjectTypeEnum objectTypes, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		// For example, absolutePath "backups/db" gives prefix "backups/db/". An empty path gives
		// an empty prefix, which lists from the bucket root.
		string prefix = absolutePath.Length > 0 ? $"{absolutePath}/" : absolutePath;
		if (!string.IsNullOrEmpty(draftMask))
		{
			// Takes the literal text before the first ? or *. For example, mask "full_*.bak" adds
			// "full_", giving "backups/db/full_". A mask starting with a wildcard does not match,
			// so the prefix stays unchanged. The rest of the mask is not applied in this method.
			Match match = Regex.Match(draftMask, @"^[^\?\*]+");
			if (match.Success)
			{
				prefix += match.Value;
			}
		}
		Logger?.LogDebug("Search prefix: {prefix}", prefix);

		// Holds the name where the next page starts. It is null for the first request.
		string? fileName = null;
		do
		{
			B2ListFileNamesResponseData listData = await DoListFileNamesRequestAsync(prefix, fileName, cancellationToken).ConfigureAwait(false);
			// A null or empty NextFileName ends the do-while after this page is yielded.
			fileName = listData.NextFileName;
			foreach (B2FileData file in listData.Files)
			{
				StorageObject storageObject = ToStorageObject(file);
				StorageObject? matchingObject = FilterByType(storageObject);
				// Cancellation is checked once per listed file, before it is yielded.
				cancellationToken.ThrowIfCancellationRequested();
				if (matchingObject is not null)
				{
					yield return matchingObject;
				}
			}
		}
		while (!string.IsNullOrEmpty(fileName));

		StorageObject? FilterByType(StorageObject storageObject)
		{
			// Anything that is not a StorageFile counts as a directory for the objectTypes flag
			// test.
			StorageObjectTypeEnum type = storageObject is StorageFile ? StorageObjectTypeEnum.File : StorageObjectTypeEnum.Directory;
			return objectTypes.HasFlag(type) ? storageObject : null;
		}
	}

	#endregion

	#region get basic info

	public async Task<B2GetFileInfoResponseData> GetFileInfoAsync(string fileId, CancellationToken cancellationToken)
	{
		// The bucket id is fetched outside the try, so its failures are not translated by this
		// method's handler.
		string bucketId = await GetBucketIdAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			B2GetFileInfoResponseData response = await RequestAsync<B2GetFileInfoResponseData>(() => Task.FromResult(new HttpRequestMessage(HttpMethod.Post, $"{_requestUrlPrefix}/b2_get_file_info") { Content = new { fileId }.ToJsonContent(new WriteJsonOptions() { WriteCamelCase = true }) }), cancellationToken).ConfigureAwait(false);
			// The file is rejected unless it belongs to the configured bucket and its name starts
			// with the configured path. This keeps an id from outside that area from being
			// returned.
			if (response.BucketId != bucketId || !response.FileName.StartsWith(_storageSettings.Path))
			{
				throw StorageSecurityException.PathAccessDenied(response.FileName);
			}
			return response;
		}
		catch (Exception ex)
		{
			if (ex.IsCancellationException(cancellationToken))
				throw;
			if (ex is StorageException)
				throw;
			if(ex is BackblazeB2Exception b2Exception )
			{
				switch(b2Exception.ErrorCodeLowCase)
				{
					case "unauthorized":
						throw CreateUnauthorizedRequestException("b2_get_file_info", ex);
					case "not_found":
						// Only the id is known here, so the error names the file as "id:" followed
						// by the id.
						throw CreateFileNotFoundException($"id:{fileId}", ex);
				}
			}
			throw new StorageUnexpectedException(ex);
		}
	}

	#endregion

	#region upload sessions

	public async Task<B2FinishLargeFileResponseData> MergeChunksAsync(string fileId, IEnumerable<string> partSha1Array, CancellationToken cancellationToken)
	{
		try
		{
			return await RequestAsync<B2FinishLargeFileResponseData>(() => Task.FromResult(new HttpRequestMessage(HttpMethod.Post, $"{_requestUrlPrefix}/b2_finish_large_file") { Content = new { fileId, partSha1Array }.ToJsonContent(new WriteJsonOptions() { WriteCamelCase = true }) }), cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			if (ex.IsCancellationException(cancellationToken))
				throw;
			if (ex is StorageException)
				throw;
			// Only the unauthorized code is mapped here. Every other B2 error becomes
			// StorageUnexpectedException.
			if(ex is BackblazeB2Exception b2Exception && b2Exception.ErrorCodeLowCase == "unauthorized")
			{
				throw CreateUnauthorizedRequestException("b2_finish_large_file", ex);
			}
			throw new StorageUnexpectedException(ex);
		}
	}

	public async Task<B2GetUploadPartUrlResponseData> GetUploadPartUrlAsync(string fileId, CancellationToken cancellationToken)
	{
		try
		{
			return await RequestAsync<B2GetUploadPartUrlResponseData>(() => Task.FromResult(new HttpRequestMessage(HttpMethod.Post, $"{_requestUrlPrefix}/b2_get_upload_part_url") { Content = new { fileId }.ToJsonContent(new WriteJsonOptions() { WriteCamelCase = true }) }), cancellationToken).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			if (ex.IsCancellationException(cancellationToken))
				throw;
			if (ex is StorageException)
				throw;
			if(ex is BackblazeB2Exception b2Exception)
			{
				switch(b2Exception.ErrorCodeLowCase)
				{
					case "unauthorized":
						throw CreateUnauthorizedRequestException("b2_get_upload_part_url", ex);
					// A storage cap error is reported as a usage-cap exception naming the API
					// call.
					case "storage_cap_exceeded":
						throw CreateUsageCapExceededRequestException("b2_get_upload_part_url", ex);
				}
			}
			throw new StorageUnexpectedException(ex);
		}
	}

	#endregion
}
