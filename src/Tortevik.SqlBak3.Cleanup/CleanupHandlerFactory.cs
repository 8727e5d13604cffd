/*
 * Picks a cleanup handler by source type: MsSql gets its own handler and every other type gets the
 * default handler with that type. Loggers come from the optional provider and stay null when it or
 * the registration is absent.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Cleanup.Handlers;
using Tortevik.SqlBak3.Common.Cleanup;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.Cleanup
{
    public static class CleanupHandlerFactory
    {
        public static ICleanupHandler CreateCleanupHandler(SourceTypeEnum sourceType, IServiceProvider? services)
        {
            return sourceType switch
            {
                SourceTypeEnum.MsSql => new MsSqlCleanupHandler(services?.GetService<ILogger<MsSqlCleanupHandler>>()),
                _ => new DefaultCleanupHandler(sourceType, services?.GetService<ILogger<DefaultCleanupHandler>>())
            };
        }
    }
}
