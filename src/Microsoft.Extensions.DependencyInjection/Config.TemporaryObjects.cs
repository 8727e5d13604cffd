/*
 * Registers the shared reference-counting context and the handler as singletons; TryAdd keeps any
 * context registered earlier, while the handler is always added.
 */
using Microsoft.Extensions.DependencyInjection.Extensions;
using Tortevik.TemporaryObjects;

namespace Microsoft.Extensions.DependencyInjection
{
    public static partial class Config
    {
        public static IServiceCollection UseDefaultTemporaryObjectsHandler(this IServiceCollection services)
        {
            services.TryAddSingleton<ITemporaryObjectsHandlerContext, TemporaryObjectsHandlerContext>();
            return services.AddSingleton<ITemporaryObjectsHandler, TemporaryObjectsHandler>();
        }
    }
}
