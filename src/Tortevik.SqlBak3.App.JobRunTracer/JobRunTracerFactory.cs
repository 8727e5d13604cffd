/*
 * Creates a new tracer on each call for backup, restore or maintenance jobs. ActivatorUtilities
 * fills each constructor from the service provider, so the tracer classes need not be registered,
 * though their dependencies must be.
 */
using Microsoft.Extensions.DependencyInjection;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;

namespace Tortevik.SqlBak3.App.JobRunTracer;

internal class JobRunTracerFactory : IJobRunTracerFactory
{
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// The provider is held for the factory's lifetime and used to resolve tracer dependencies on
    /// every call.
    /// </summary>
    public JobRunTracerFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public IBackupJobRunTracer CreateBackupJobRunTracer()
    {
        return ActivatorUtilities.CreateInstance<BackupJobRunTracer>(_serviceProvider);
    }

    public IRestoreJobRunTracer CreateRestoreJobRunTracer()
    {
        return ActivatorUtilities.CreateInstance<RestoreJobRunTracer>(_serviceProvider);
    }

    public IMaintenanceJobRunTracer CreateMaintenanceJobRunTracer()
    {
        return ActivatorUtilities.CreateInstance<MaintenanceJobRunTracer>(_serviceProvider);
    }
}
