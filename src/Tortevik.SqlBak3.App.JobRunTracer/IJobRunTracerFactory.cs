/*
 * Creates one tracer per job kind (backup, restore, maintenance), each returning trace records
 * typed for that kind.
 */
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;

namespace Tortevik.SqlBak3.App.JobRunTracer;

public interface IJobRunTracerFactory
{
    IBackupJobRunTracer CreateBackupJobRunTracer();

    IRestoreJobRunTracer CreateRestoreJobRunTracer();

    IMaintenanceJobRunTracer CreateMaintenanceJobRunTracer();
}
