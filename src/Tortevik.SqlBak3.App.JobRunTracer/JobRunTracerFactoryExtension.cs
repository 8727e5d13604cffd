/*
 * Selects the tracer for a job type by dispatching to the matching factory method, so a caller
 * holding only a JobTypeEnum gets the right tracer. Any value other than Backup, Restore or
 * Maintenance throws DevException.
 */
using Tortevik.Common;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.JobRunTracer;

public static class JobRunTracerFactoryExtension
{
    public static IJobRunTracer CreateJobRunTracer(
        this IJobRunTracerFactory factory,
        JobTypeEnum jobType)
    {
        return jobType switch
        {
            JobTypeEnum.Backup => factory.CreateBackupJobRunTracer(),
            JobTypeEnum.Restore => factory.CreateRestoreJobRunTracer(),
            JobTypeEnum.Maintenance => factory.CreateMaintenanceJobRunTracer(),
            _ => throw new DevException($"Unsupported job type: \"{jobType}\".")
        };
    }
}
