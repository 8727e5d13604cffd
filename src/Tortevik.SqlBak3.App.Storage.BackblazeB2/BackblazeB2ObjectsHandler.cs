using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.Common.Exceptions;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Interaction;
using Tortevik.Rest;
using Tortevik.Utils;
using System.Net;
using System.Net.Http.Headers;
#if NET7_0_OR_GREATER
using System.Security.Cryptography;

#else
using System.Security.Cryptography;

#endif

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2
{
	public sealed partial class BackblazeB2ObjectsHandler: HttpBasedStorageObjectsHandler
	{
		private static readonly string BackblazeB2ApiUrl = Environment.GetEnvironmentVariable("SQLBAK_CLI_B2_API_URL") ?? "https://api.backblazeb2.com";
		private const string ApiVersionUrl = "b2api/v2";
		private const char DirectorySeparatorChar = '/';
		private const string EmptyFileName = ".bzEmpty";
		private const string ContentTypeDefault = "b2/x-auto";
		private const int MinDownloadPartSize = 1024 * 1024; // Minimum download part size.

		private readonly BackblazeB2Settings _storageSettings;
		private B2AuthorizationData? _authorizationData;
		private string? _bucketId;

		public BackblazeB2ObjectsHandler(IStorageSettings storageSettings, ILogger<BackblazeB2ObjectsHandler>? logger,
			HttpClient httpClient)
			: base(logger, httpClient)
		{
			_storageSettings = new(storageSettings);
			_authorizationData = null;
			_bucketId = null;
		}

		#region Basic handling

		protected override StorageInvalidFileNameException CreateInvalidFileNameException(string fileName,
			Exception innerException) =>
			new(fileName, new Exception(BackblazeB2Strings.ERROR_InvalidPath, innerException));

		protected override StorageInvalidDirectoryNameException CreateInvalidDirectoryNameException(
			string directoryName, Exception innerException) =>
			new(directoryName, new Exception(BackblazeB2Strings.ERROR_InvalidPath, innerException));

		private static StorageInvalidPathException CreateInvalidPathException(string absolutePath) =>
			new(absolutePath, new Exception(BackblazeB2Strings.ERROR_InvalidPath));

		private static StorageSecurityException CreateUnauthorizedRequestException(string request, Exception innerException) =>
			new StorageSecurityException(string.Format(BackblazeB2Strings.ERROR_InsufficientRights1, request), innerException);

		private static StorageUnexpectedException CreateUsageCapExceededRequestException(string request, Exception innerException) =>
			new StorageUnexpectedException(string.Format(BackblazeB2Strings.ERROR_UsageCapExceeded1, request), innerException);

		private StorageFileNotFoundException CreateFileNotFoundException(string absolutePath, Exception? innerException = null) =>
			new(ToDisplayPath(_storageSettings.BucketName, absolutePath), innerException);

		#endregion

		#region Conversion

		private bool IsPathValid(string path) => path == string.Empty || path.Split(DirectorySeparatorChar).All(p => IsObjectNameValid(p, StorageObjectTypeEnum.Directory));

		private static string ToDisplayPath(string backetName, string absolutePath) => $"{backetName}>{absolutePath}";

		private static string NormalizedRelativePathToStorageRelativePath(string normalizedRelativePath)
		{
			if (!StorageObjectId.IsValidNormalizedRelativePath(normalizedRelativePath)) {
				throw new StorageInvalidPathException(normalizedRelativePath, null);
			}

			var relativePath = normalizedRelativePath.Replace(
				StorageObjectId.DirectorySeparatorChar,
				DirectorySeparatorChar
			);

			return relativePath;
		}

		private string ToStorageAbsolutePath(string normalizedRelativePath, bool wrapUnexpectedExceptions = true)
		{
			string absolutePath;

			try {
				absolutePath = (_storageSettings.Path + DirectorySeparatorChar + NormalizedRelativePathToStorageRelativePath(normalizedRelativePath)).Trim(DirectorySeparatorChar);

				if (!IsPathValid(absolutePath)) {
					throw CreateInvalidPathException(absolutePath);
				}

				Logger?.LogTrace("Relative directory path: \"{relativePath}\"; absolute path: \"{absolutePath}\".", normalizedRelativePath, absolutePath);
			} catch (Exception e) {
				if (e is StorageException) {
					throw;
				}

				if (wrapUnexpectedExceptions) {
					throw new StorageUnexpectedException(e);
				}

				throw;
			}

			return absolutePath;
		}

		private bool TryToStorageAbsolutePath(string normalizedRelativePath, out string absolutePath)
		{
			bool success;
			try {
				absolutePath = ToStorageAbsolutePath(normalizedRelativePath, false);
				success = true;
			} catch (Exception e) {
				success = false;
				absolutePath = normalizedRelativePath;
				Logger?.LogWarning(e, "Failed to convert relative path to absolute path. Path: \"{path}\".", normalizedRelativePath);
			}

			return success;
		}

		private string ToStorageNormalizedRelativePath(string absolutePath)
		{
			string normalizedRelativePath;

			if (_storageSettings.Path == string.Empty || absolutePath == _storageSettings.Path ||
			    absolutePath.StartsWith(_storageSettings.Path + DirectorySeparatorChar)) {
				normalizedRelativePath = absolutePath[_storageSettings.Path.Length..].TrimStart(DirectorySeparatorChar).Replace(DirectorySeparatorChar, StorageObjectId.DirectorySeparatorChar);
			} else {
				normalizedRelativePath = absolutePath;
			}

			return normalizedRelativePath;
		}

		private BackblazeB2File ToStorageFile(B2FileData fileInfo)
		{
			var relativePath = ToStorageNormalizedRelativePath(fileInfo.FileName);

			BackblazeB2FileChecksum? checksum;
			Match match;

			if (fileInfo.Sha1 is not null && (match = Sha1ValidValue.Match(fileInfo.Sha1)).Success) {
				checksum = new(match.Groups["h"].Value, fileInfo.Length, 1, static () => SHA1.Create());
			} else if (fileInfo.FileInfo?.TryGetValue("large_file_sha1", out var largeFileSha1) == true && largeFileSha1 is not null && (match = LargeFileSha1ValidValue.Match(largeFileSha1)).Success) {
				checksum = new(largeFileSha1, long.Parse(match.Groups["ps"].Value), int.Parse(match.Groups["pc"].Value), static () => SHA1.Create());
			} else if (fileInfo.Md5 is not null && (match = Md5ValidValue.Match(fileInfo.Md5)).Success) {
				checksum = new(fileInfo.Md5, fileInfo.Length, 1, static () => CustomMD5.Create());
			} else {
				checksum = null;
			}

			var file = new BackblazeB2File(relativePath, fileInfo.FileId, fileInfo.Length) { Checksum = checksum };

			return file;
		}

		private BackblazeB2Directory ToStorageDirectory(B2FileData directoryInfo)
		{
			var relativePath = ToStorageNormalizedRelativePath(directoryInfo.FileName.TrimEnd(DirectorySeparatorChar));

			BackblazeB2Directory directory = new(relativePath);

			return directory;
		}

		private StorageObject? ToStorageObject(B2FileData objectInfo)
		{
			StorageObject? storageObject;

			if (objectInfo.IsDirectory) {
				storageObject = ToStorageDirectory(objectInfo);
			} else if (objectInfo.IsFile) {
				storageObject = ToStorageFile(objectInfo);
			} else {
				storageObject = null;
			}

			return storageObject;
		}

		#endregion

		#region API

		private static async Task<string> ComputeStreamSha1AsHexStringAsync(Stream stream, CancellationToken cancellationToken)
		{
			using var sha1 = SHA1.Create();
			var hash = await sha1.ComputeStreamHashAsync(stream, cancellationToken).ConfigureAwait(false);
			return BytesToHexString(hash);
		}

		private static Uri BuildUri(string baseUrl, params string[] paths) => new(string.Join(DirectorySeparatorChar, [baseUrl, .. paths]));

		private Task<B2ErrorData> ReadErrorAsync(HttpResponseMessage responseMessage, CancellationToken cancellationToken) => RestHelper.ReadContentAsJsonAsync<B2ErrorData>(responseMessage, BackblazeB2Helper.JsonSerializerOptionsDefault, cancellationToken);

		protected override async Task EnsureSuccessStatusCodeAsync(HttpResponseMessage responseMessage, CancellationToken cancellationToken)
		{
			if (!responseMessage.IsSuccessStatusCode) {
				try {
					var errorData = await ReadErrorAsync(responseMessage, cancellationToken).ConfigureAwait(false);
					throw new BackblazeB2Exception(errorData);
				} catch (BackblazeB2Exception) {
					throw;
				} catch (Exception e) {
					Logger?.LogWarning(e, "Failed to get error data.");
				}

				responseMessage.EnsureSuccessStatusCode();
			}
		}

		private async Task<T> RequestAsync<T>(Func<Task<HttpRequestMessage>> requestMessageBuilder, CancellationToken cancellationToken)
			where T : class
		{
			T result;

			try {
				result = await DoRequestAsync<T>(requestMessageBuilder, cancellationToken).ConfigureAwait(false);
			} catch (BackblazeB2Exception e) when (e.StatusCode == HttpStatusCode.Unauthorized) {
				if (e.ErrorCodeLowCase is "bad_auth_token" or "expired_auth_token") {
					_authorizationData = null;
					result = await DoRequestAsync<T>(requestMessageBuilder, cancellationToken).ConfigureAwait(false);
				} else {
					throw;
				}
			}

			return result;
		}

		private async Task<T> DoRequestAsync<T>(Func<Task<HttpRequestMessage>> requestMessageBuilder, CancellationToken cancellationToken)
			where T : class
		{
			using var responseMessage = await RequestHeadersAsync(requestMessageBuilder, cancellationToken).ConfigureAwait(false);
			await EnsureSuccessStatusCodeAsync(responseMessage, cancellationToken).ConfigureAwait(false);

			return await RestHelper.ReadContentAsJsonAsync<T>(responseMessage, BackblazeB2Helper.JsonSerializerOptionsDefault, cancellationToken).ConfigureAwait(false);
		}

		private async Task<B2AuthorizeAccountResponseData> DoAuthorizeAccountRequestAsync(CancellationToken cancellationToken)
		{
			var requestUri = BuildUri(BackblazeB2ApiUrl, ApiVersionUrl, "b2_authorize_account");

			try {
				var result = await RequestAsync<B2AuthorizeAccountResponseData>(() =>
				{
					B2AuthorizeAccountRequest request = new(requestUri.AbsoluteUri, _storageSettings.AccessKeyId, _storageSettings.AccessKey);

					var requestMessage = request.CreateRequestMessage();

					return Task.FromResult(requestMessage);
				}, cancellationToken).ConfigureAwait(false);

				return result;
			} catch (Exception e) {
				if (e.IsCancellationException(cancellationToken) || e is StorageException) {
					throw;
				}

				if (e is BackblazeB2Exception { ErrorCodeLowCase: "unauthorized" or "unsupported" or "transaction_cap_exceeded" }) {
					throw new StorageConnectionException(e);
				}

				throw new StorageUnexpectedException(e);
			}
		}

		private async Task<B2AuthorizationData> GetAuthorizationDataAsync(CancellationToken cancellationToken)
		{
			if (_authorizationData is not null && (DateTime.UtcNow - _authorizationData.CreatedAt).TotalHours > 23.0) {
				_authorizationData = null;
			}

			var authorizationData = _authorizationData;

			if (authorizationData is null) {
				var response = await DoAuthorizeAccountRequestAsync(cancellationToken).ConfigureAwait(false);
				authorizationData = _authorizationData = response;
			}

			return authorizationData;
		}

		private async Task<string> GetBucketIdAsync(CancellationToken cancellationToken)
		{
			var result = _bucketId;

			result ??= _bucketId = (await ValidateBucketAsync(cancellationToken).ConfigureAwait(false)).BucketId;

			return result;
		}

		private async Task<B2GetFileInfoResponseData> DoGetFileInfoRequestAsync(string fileId, CancellationToken cancellationToken)
		{
			try {
				var response = await RequestAsync<B2GetFileInfoResponseData>(async () =>
				{
					var authorizationData = await GetAuthorizationDataAsync(cancellationToken).ConfigureAwait(false);

					var requestUri = BuildUri(
						authorizationData.ApiUrl,
						ApiVersionUrl, "b2_get_file_info");

					B2GetFileInfoRequest request = new(
						requestUri.AbsoluteUri,
						authorizationData.AuthorizationToken, fileId);
					var requestMessage = request.CreateRequestMessage();

					return requestMessage;
				}, cancellationToken).ConfigureAwait(false);

				return response;
			} catch (BackblazeB2Exception e) when (e.ErrorCodeLowCase == "not_found") {
				throw CreateFileNotFoundException($"id:{fileId}", e);
			}
		}

		private async Task<B2DeleteFileVersionResponseData> DoDeleteFileVersionRequestAsync(string fileName, string fileId, CancellationToken cancellationToken)
		{
			try {
				var response = await RequestAsync<B2DeleteFileVersionResponseData>(() => CreateDeleteFileVersionRequestMessageAsync(cancellationToken, fileName, fileId), cancellationToken).ConfigureAwait(false);

				return response;
			} catch (BackblazeB2Exception e) when (e.ErrorCodeLowCase == "file_not_present") {
				throw CreateFileNotFoundException(fileName, e);
			}
		}

		private async Task<B2FinishLargeFileResponseData> DoFinishLargeFileRequestAsync(string fileId, IEnumerable<string> partSha1Array, CancellationToken cancellationToken)
		{
			var response = await RequestAsync<B2FinishLargeFileResponseData>(() => CreateFinishLargeFileRequestMessageAsync(cancellationToken, fileId, partSha1Array), cancellationToken).ConfigureAwait(false);

			return response;
		}

		private async Task<B2CancelLargeFileResponseData> DoCancelLargeFileRequestAsync(string fileId, CancellationToken cancellationToken)
		{
			var response = await RequestAsync<B2CancelLargeFileResponseData>(() => CreateCancelLargeFileRequestMessageAsync(cancellationToken, fileId), cancellationToken).ConfigureAwait(false);

			return response;
		}

		private async Task<B2GetUploadPartUrlResponseData> DoGetUploadPartUrlRequestAsync(string fileId, CancellationToken cancellationToken)
		{
			var response = await RequestAsync<B2GetUploadPartUrlResponseData>(() => CreateGetUploadPartUrlRequestMessageAsync(fileId, cancellationToken), cancellationToken).ConfigureAwait(false);

			return response;
		}

		#endregion

		protected override Regex? GetReservedObjectNamesRegex()
		{
			return null;
		}

		protected override Regex GetInvalidObjectNameCharsRegex()
		{
			return InvalidCharsRegex;
		}

		protected override IStorageSettingsBase GetStorageSettings()
		{
			return _storageSettings;
		}

		#region Metadata

		protected override string? DoGetRootPath()
		{
			return _storageSettings.Path;
		}

		protected override Task<StorageLocationInfo> DoGetLocationInfoAsync(CancellationToken cancellationToken)
		{
			var locationInfo = new StorageLocationInfo(
				("bucket", _storageSettings.BucketName)
			);

			return Task.FromResult(locationInfo);
		}

		#endregion

		#region Object info

		protected override string DoGetObjectDisplayPath(StorageObjectId objectId)
		{
			if (!TryToStorageAbsolutePath(objectId.RelativePath, out var absolutePath)) {
				absolutePath = objectId.RelativePath;
			}

			return ToDisplayPath(_storageSettings.BucketName, absolutePath);
		}

		#endregion

		#region Directory operations

		protected override Task<IStorageMetadata> DoGetMetadataAsync(CancellationToken cancellationToken)
		{
			return Task.FromResult<IStorageMetadata>(new BackblazeB2Metadata());
		}

		public override IAsyncEnumerable<StorageObject> EnumerateObjectsAsync(StorageObjectId directoryId, string? draftMask = null, StorageObjectTypeEnum objectTypes = (StorageObjectTypeEnum.File | StorageObjectTypeEnum.Directory))
		{
			var absolutePath = ToStorageAbsolutePath(directoryId.RelativePath);
			return DoEnumerateObjectsAsync(absolutePath, draftMask, objectTypes);
		}

		private IAsyncEnumerable<StorageObject> EnumerateObjectsAsync(string absolutePath, string? draftMask, StorageObjectTypeEnum objectTypes)
		{
			return DoEnumerateObjectsAsync(absolutePath, draftMask, objectTypes);
		}

		private async IAsyncEnumerable<StorageObject> DoEnumerateObjectsAsync(string absolutePath, string? draftMask, StorageObjectTypeEnum objectTypes, [EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			B2ListFileNamesResponseData fileInfoListInfo;

			string? startFileName = null;
			var prefix = (absolutePath.Length > 0 ? absolutePath + DirectorySeparatorChar : absolutePath) + Regex.Match(draftMask ?? string.Empty, @"^[^\?\*]*").Value;

			do {
				fileInfoListInfo = (await ListFileNamesAsync(prefix, startFileName, cancellationToken).ConfigureAwait(false));

				foreach (var item in fileInfoListInfo.Files) {
					var storageObject = ToStorageObject(item);

					if (storageObject is not null && objectTypes.HasFlag(storageObject.ObjectType) &&
					    FileNamesMaskParser.IsNameMatchMask(storageObject.Name, draftMask)) {
						yield return storageObject;
					}
				}

				startFileName = fileInfoListInfo.NextFileName;
			} while (fileInfoListInfo.NextFileName is not null);
		}

		#endregion
	}
}
