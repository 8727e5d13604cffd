/*
 * Backup job-run trace that exposes the backup operations recorded in the run.
 */
using System.Collections.Generic;

namespace Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

public interface IBackupJobRunTraceInfo : IJobRunTraceInfo
{
    IEnumerable<IBackupTraceInfo> Backups { get; }
}
