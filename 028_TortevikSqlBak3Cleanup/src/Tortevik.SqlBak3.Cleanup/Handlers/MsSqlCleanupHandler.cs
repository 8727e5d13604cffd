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
    }
}
