/*
 * Registers JobRunTracerFactory as the one shared IJobRunTracerFactory in the service container,
 * returning the collection for chaining.
 */
using Tortevik.SqlBak3.App.JobRunTracer;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Config
{
    public static IServiceCollection UseDefaultJobRunTracerFactory(this IServiceCollection services)
    {
        return services.AddSingleton<IJobRunTracerFactory, JobRunTracerFactory>();
    }
}
