/*
 * Builds the per-source pieces a job run works with: a handler for each source, and then the
 * parameters for backing up one object or for restoring one object from its downloaded backups.
 */
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Job.Common.Factory;

/// <summary>
/// Makes the source handler of a job's source, and the backup and restore parameters of its objects.
/// </summary>
public interface ISourceObjectsHandlerFactory
{
    ISourceObjectsHandler CreateHandler(IJobSourceSettings sourceSettings, IJobSettings jobSettings);

    SourceObjectBackupParams CreateObjectBackupParams(SourceObject sourceObject, IObjectBackupSettings objectBackupSettings,
        IBackupJobSourceSettings sourceSettings, IBackupJobSettings jobSettings, IBackupJobRunParams jobRunParams, BackupKindEnum? backupKindOverride = null);

    string GetRestoreFolder(IRestoreJobSourceSettings sourceSettings);

    /// <summary>
    /// Receives the backups as SourceObjectBackup values typed with IDownloadTraceInfo, so each
    /// backup comes paired with the trace of its download.
    /// </summary>
    SourceObjectRestoreParams CreateObjectRestoreParams(IObjectRestoreSettings objectRestoreSettings, IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups,
        IRestoreJobSourceSettings sourceSettings, IRestoreJobSettings jobSettings, IRestoreJobRunParams jobRunParams);
}
