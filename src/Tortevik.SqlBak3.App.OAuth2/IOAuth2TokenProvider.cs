/*
 * Contract for per-storage OAuth2 access tokens: locking, retrieving and invalidating them by
 * storage id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.SqlBak3.App.OAuth2
{
	public interface IOAuth2TokenProvider
	{
		public Task<IDisposable> LockAccessTokenAsync(string storageId, CancellationToken cancellationToken = default);

		public Task<string> GetAccessTokenAsync(string storageId, CancellationToken cancellationToken = default);

		public void InvalidateAccessToken(string storageId);
	}
}
