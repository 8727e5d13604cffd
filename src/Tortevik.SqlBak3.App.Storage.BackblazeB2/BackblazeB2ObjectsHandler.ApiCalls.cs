/*
 * Wraps single B2 API calls for the objects handler, each sending one request through the shared
 * RequestAsync helper and translating failures into storage exceptions. Each method hands
 * RequestAsync a factory lambda rather than a ready message, so the request is built inside the
 * helper. Errors follow one pattern: cancellation and existing StorageException instances pass
 * through unchanged, and a B2 "unauthorized" code becomes an unauthorized exception naming the API
 * operation. Only for upload URLs does "storage_cap_exceeded" become a usage-cap exception.
 * Anything else is wrapped as StorageUnexpectedException.
 */
using System.Net.Http;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;

public sealed partial class BackblazeB2ObjectsHandler : HttpBasedStorageObjectsHandler
{
	/// <summary>
	/// Settings the handler reads: credentials, the target bucket, separate thread counts for
	/// uploads and downloads, and whether file checksums are validated.
	/// </summary>
	public interface IStorageSettings : IStorageSettingsBase
	{
		string AccessKeyId { get; }
		string AccessKey { get; }
		string BucketName { get; }

		int UploadThreadsCount { get; }

		int DownloadThreadsCount { get; }

        bool ValidateFileChecksum { get; }
    }

	private async Task<B2GetUploadUrlResponseData> GetUploadUrlAsync(CancellationToken cancellationToken)
	{
		try
		{
			var b2GetUploadUrlResponse = await RequestAsync<B2GetUploadUrlResponseData>(
				() => CreateGetUploadUrlRequestMessageAsync(cancellationToken),
				cancellationToken).ConfigureAwait(false);

			return b2GetUploadUrlResponse;
		}
		catch (Exception ex)
		{
			// Cancellation of this token and errors already classified as storage errors are
			// rethrown as they are, so they are not wrapped a second time as unexpected.
			if (ex.IsCancellationException(cancellationToken, false) || ex is StorageException)
			{
				throw;
			}

			if (ex is BackblazeB2Exception backblazeB2Exception)
			{
				// Codes are compared in lower case, and any code other than these two falls
				// through to the unexpected-error wrap below.
				switch (backblazeB2Exception.ErrorCodeLowCase)
				{
					case "unauthorized":
						throw CreateUnauthorizedRequestException("b2_get_upload_url", ex);
					case "storage_cap_exceeded":
						throw CreateUsageCapExceededRequestException("b2_get_upload_url", ex);
				}
			}

			throw new StorageUnexpectedException(ex);
		}
	}

	/// <summary>
	/// Lists file versions, passing the prefix and the start name and id unchanged to the request
	/// builder; only "unauthorized" gets its own exception.
	/// </summary>
	private async Task<B2ListFileVersionsResponseData> ListFileVersionsAsync(string prefix, string startFileName, string startFileId, CancellationToken cancellationToken)
	{
		try
		{
			var pathListRequestResponseData = await RequestAsync<B2ListFileVersionsResponseData>(
				() => CreateListFileVersionsRequestMessageAsync(cancellationToken, prefix, startFileName, startFileId),
				cancellationToken).ConfigureAwait(false);

			return pathListRequestResponseData;
		}
		catch (Exception ex)
		{
			if (ex.IsCancellationException(cancellationToken, false) || ex is StorageException)
			{
				throw;
			}

			if (ex is BackblazeB2Exception backblazeB2Exception && backblazeB2Exception.ErrorCodeLowCase == "unauthorized")
			{
				throw CreateUnauthorizedRequestException("b2_list_file_versions", ex);
			}

			throw new StorageUnexpectedException(ex);
		}
	}

	/// <summary>
	/// Same flow as the version listing, but takes only a start name and reports failures as
	/// b2_list_file_names.
	/// </summary>
	private async Task<B2ListFileNamesResponseData> ListFileNamesAsync(string prefix, string startFileName, CancellationToken cancellationToken)
	{
		try
		{
			var response = await RequestAsync<B2ListFileNamesResponseData>(
				() => CreateListFileNamesRequestMessageAsync(cancellationToken, prefix, startFileName),
				cancellationToken).ConfigureAwait(false);

			return response;
		}
		catch (Exception ex)
		{
			if (ex.IsCancellationException(cancellationToken, false) || ex is StorageException)
			{
				throw;
			}

			if (ex is BackblazeB2Exception backblazeB2Exception && backblazeB2Exception.ErrorCodeLowCase == "unauthorized")
			{
				throw CreateUnauthorizedRequestException("b2_list_file_names", ex);
			}

			throw new StorageUnexpectedException(ex);
		}
	}

	/// <summary>
	/// Starts a large file with the given name and file info, reporting an unauthorized failure as
	/// b2_start_large_file.
	/// </summary>
	private async Task<B2StartLargeFileResponseData> StartLargeFileAsync(string fileName, IDictionary<string, string> fileInfo, CancellationToken cancellationToken)
	{
		try
		{
			var largeFileResponse = await RequestAsync<B2StartLargeFileResponseData>(
				() => CreateStartLargeFileRequestMessageAsync(cancellationToken, fileName, fileInfo),
				cancellationToken).ConfigureAwait(false);

			return largeFileResponse;
		}
		catch (Exception ex)
		{
			if (ex.IsCancellationException(cancellationToken, false) || ex is StorageException)
			{
				throw;
			}

			if (ex is BackblazeB2Exception backblazeB2Exception && backblazeB2Exception.ErrorCodeLowCase == "unauthorized")
			{
				throw CreateUnauthorizedRequestException("b2_start_large_file", ex);
			}

			throw new StorageUnexpectedException(ex);
		}
	}

	private async Task<B2BucketData> ValidateBucketAsync(CancellationToken cancellationToken)
	{
		try
		{
			var response = await RequestAsync<B2ListBucketsResponseData>(
				async () =>
				{
					// Authorization data is read inside the factory, so the API URL, account id
					// and token come from whatever authorization is current when the message is
					// built.
					var authorizationData = await GetAuthorizationDataAsync(cancellationToken);
					return new B2ListBucketsRequest(BuildUri(authorizationData.ApiUrl, ApiVersionUrl, "b2_list_buckets").AbsoluteUri, authorizationData.AccountId, authorizationData.AuthorizationToken) { BucketName = _storageSettings.BucketName }.CreateRequestMessage();
				},
				cancellationToken).ConfigureAwait(false);

			// The returned buckets are matched again by exact, case-sensitive name and the first
			// match is returned. No match throws bucket-not-found with no inner exception, inside
			// the same try block as the request.
			var bucketData = response.Buckets.Where(b => b.BucketName == _storageSettings.BucketName).FirstOrDefault()
				?? throw new StorageBucketNotFoundException(_storageSettings.BucketName, null);

			return bucketData;
		}
		catch (Exception ex)
		{
			if (ex.IsCancellationException(cancellationToken, false) || ex is StorageException)
			{
				throw;
			}

			if (ex is BackblazeB2Exception backblazeB2Exception && backblazeB2Exception.ErrorCodeLowCase == "unauthorized")
			{
				throw CreateUnauthorizedRequestException("b2_list_buckets", ex);
			}

			throw new StorageUnexpectedException(ex);
		}
	}
}
