/*
 * Settings bases for OAuth2 storages. The common settings name a credential by UniqueId, and the
 * handler settings fetch access tokens through a delegate supplied at construction.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Tortevik.SqlBak3.App.Job.Storage.Settings.Common
{
    public abstract class OAuth2StorageCommonSettings : AbstractStorageCommonSettings
    {
        /// <summary>
        /// Required. Corresponds with UniqueId used for OAuth credential.
        /// </summary>
        public required string UniqueId { get; set; }
    }

    internal abstract class OAuth2StorageObjectsHandlerSettings
    {
        private readonly Func<CancellationToken, Task<string>> _tokenProvider;
        
        protected OAuth2StorageObjectsHandlerSettings(Func<CancellationToken, Task<string>> tokenProvider)
        {
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// Each call invokes the provider again and passes the cancellation token through; nothing
        /// is cached here.
        /// </summary>
        public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
            => _tokenProvider.Invoke(cancellationToken);
    }
}
