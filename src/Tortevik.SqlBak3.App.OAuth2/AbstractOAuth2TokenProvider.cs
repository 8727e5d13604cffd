/*
 * Supplies OAuth2 access tokens per storage id, keeping token info in a static memory cache shared
 * by every instance and subclass. GetAccessTokenAsync holds the storage id's lock while it reads
 * the cache or asks the subclass to request new info, then refreshes through the subclass once
 * expiry is under five minutes away. InvalidateAccessToken removes the entry, so the next call
 * requests afresh.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

using Tortevik.SqlBak3.OAuth2;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.OAuth2
{
	public abstract class AbstractOAuth2TokenProvider : IOAuth2TokenProvider
	{
		protected ILogger Logger { get; }

		protected abstract Task<IOAuth2TokenInfo> RequestTokenInfoAsync(string storageId, CancellationToken cancellationToken);

		protected abstract Task<IOAuth2TokenInfo> RefreshTokenInfoAsync(string storageId, IOAuth2TokenInfo tokenInfo, CancellationToken cancellationToken);

		protected AbstractOAuth2TokenProvider(ILogger logger)
		{
			Logger = logger;
		}

		/// <summary>
		/// No expiration is set on entries, so they remain until removed or overwritten.
		/// </summary>
		private static readonly MemoryCache _cache = new(new MemoryCacheOptions());
		private static readonly TimeSpan SafeIntervalBeforeTokenExpiration = TimeSpan.FromMinutes(5);

		public static void InvalidateAccessToken(string storageId) => _cache.Remove(storageId);

		public async Task<string> GetAccessTokenAsync(string storageId, CancellationToken cancellationToken = default)
		{
			// The handle is disposed on return, so the lock spans lookup, request and refresh for
			// this storage id.
			using var _ = await LockAccessTokenAsync(storageId, cancellationToken).ConfigureAwait(false);

			object cacheKey = storageId;
			var tokenInfo = await _cache.GetOrCreateAsync(cacheKey, _ => RequestTokenInfoAsync(storageId, cancellationToken)).ConfigureAwait(false);

			// Example: 4 minutes left is under 5, so the token is refreshed; info without
			// ExpiresAt is never refreshed here.
			if (tokenInfo.ExpiresAt.HasValue && tokenInfo.ExpiresAt.Value - DateTime.UtcNow < SafeIntervalBeforeTokenExpiration)
			{
				tokenInfo = await RefreshTokenInfoAsync(storageId, tokenInfo, cancellationToken).ConfigureAwait(false);
				// Replaces the cached info so later callers reuse the refreshed token.
				_cache.Set(cacheKey, tokenInfo);
			}

			return tokenInfo.AccessToken!;
		}

		public static Task<IDisposable> LockAccessTokenAsync(string storageId, CancellationToken cancellationToken = default)
		{
			// The storage id is part of the lock name, giving each storage id its own lock.
			return GlobalLockAsync.TryGlobalLockAsync($"SQLBAK3-STL-{storageId}"/**storage token lock**/, -1, cancellationToken);
		}

		#region Explicit implementation of IOAuth2TokenProvider

		void IOAuth2TokenProvider.InvalidateAccessToken(string storageId) => InvalidateAccessToken(storageId);

		Task<IDisposable> IOAuth2TokenProvider.LockAccessTokenAsync(string storageId, CancellationToken cancellationToken) => LockAccessTokenAsync(storageId, cancellationToken);

		#endregion //Explicit implementation of IOAuth2TokenProvider
	}
}
