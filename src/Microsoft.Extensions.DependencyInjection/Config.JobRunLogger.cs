/*
 * Registers the job-run logging services in a dependency injection container: the record id
 * generator, a resource-backed message template provider, the logger factory and the console
 * writer with its options. Each extension returns the same collection so calls can be chained, and
 * every service except the console writer options is added as a singleton.
 */
using System.Resources;
using Tortevik.SqlBak3.App.JobRunLogger;

namespace Microsoft.Extensions.DependencyInjection;

public static partial class Config
{
    public static IServiceCollection UseJobRunLogRecordIdGenerator<T>(this IServiceCollection services)
        where T : class, IJobRunLogRecordIdGenerator
        => services.AddSingleton<IJobRunLogRecordIdGenerator, T>();

    public static IServiceCollection UseJobRunLogRecordIdGenerator(this IServiceCollection services, Func<string> idGenerator) =>
        services.AddSingleton<IJobRunLogRecordIdGenerator>(p => new JobRunLogRecordIdGenerator(idGenerator));

    /// <summary>
    /// The resource managers are enumerated only when the provider is first resolved, not when this
    /// method is called.
    /// </summary>
    public static IServiceCollection UseResourceBasedJobRunLogMessageTemplateProvider(this IServiceCollection services, IEnumerable<ResourceManager> resourceManagers) =>
        services.AddSingleton<IJobRunLogMessageTemplateProvider>(p => new ResourceBasedJobRunLogMessageTemplateProvider(resourceManagers.ToArray()));

    public static IServiceCollection UseDefaultJobRunLoggerFactory(this IServiceCollection services, JobRunLogLevelEnum defaultLogLevel) =>
        services.AddSingleton<IJobRunLoggerFactory>(p => new JobRunLoggerFactory(p, defaultLogLevel));

    public static IServiceCollection UseJobRunLogConsoleWriter(this IServiceCollection services) =>
        services.UseJobRunLogConsoleWriter<JobRunLogConsoleWriterOptions>(ServiceLifetime.Singleton);

    public static IServiceCollection UseJobRunLogConsoleWriter<T>(this IServiceCollection services, ServiceLifetime optionsLifetime)
        where T : class, IJobRunLogConsoleWriterOptions
    {
        // Options take the caller's lifetime; the parameterless overload above passes Singleton
        // with the default options class.
        services.Add(new ServiceDescriptor(typeof(IJobRunLogConsoleWriterOptions), typeof(T), optionsLifetime));
        services.AddSingleton<IJobRunLogWriter, JobRunLogConsoleWriter>();
        return services;
    }
}
