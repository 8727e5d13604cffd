/*
 * Creates one logger per job run, using the level passed in or else the factory's current level,
 * which starts at the default given and can be changed at any time. The id generator and the
 * writers are resolved from the service provider anew for each logger.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Tortevik.SqlBak3.App.JobRunLogger;

internal sealed class JobRunLoggerFactory : IJobRunLoggerFactory
{
    private readonly IServiceProvider _serviceProvider;

    public JobRunLoggerFactory(IServiceProvider serviceProvider, JobRunLogLevelEnum defaultLogLevel)
    {
        _serviceProvider = serviceProvider;
        MinimumLogLevel = defaultLogLevel;
    }

    public JobRunLogLevelEnum MinimumLogLevel { get; set; }

    public IJobRunLogger CreateJobRunLogger(string jobRunId, JobRunLogLevelEnum? minimumLogLevel = default) =>
        new JobRunLogger(jobRunId, minimumLogLevel ?? MinimumLogLevel,
            _serviceProvider.GetRequiredService<IJobRunLogRecordIdGenerator>(),
            _serviceProvider.GetServices<IJobRunLogWriter>());
}
