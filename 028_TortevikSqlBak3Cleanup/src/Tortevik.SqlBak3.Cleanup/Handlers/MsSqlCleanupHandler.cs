using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Cleanup;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Cleanup.Handlers
{
    /// <summary>
    /// MS SQL Server cleanup processing logic
    /// </summary>
    internal class MsSqlCleanupHandler(
        ILogger<MsSqlCleanupHandler> logger
    ) : AbstractCleanupHandler(logger)
    {
        // The rules for SQL Server's backups (two full backup types, the log chain) come with the MsSql source.
        protected override Task<IEnumerable<IBackupItem>> SelectBackupsToDeleteAsync(ICleanupContext cleanupContext, CleanupParams cleanupParams, CancellationToken cancellationToken)
            => throw new NotImplementedException("The cleanup of SQL Server backups is not written yet.");
    }
}
