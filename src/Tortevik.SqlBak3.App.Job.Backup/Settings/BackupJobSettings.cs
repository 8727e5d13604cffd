/*
 * Holds a backup job's settings: its sources, storages and compression settings, all required at
 * initialization. The job type is fixed to Backup, and the procedure order defaults from
 * BackupDefaults.
 */
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Schedule;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Job.Backup.Settings;

public class BackupJobSettings : AbstractJobSettings, IBackupJobSettings
{
    public BackupJobSettings() : base(JobTypeEnum.Backup)
    {
    }

    public required IEnumerable<IBackupJobSourceSettings> Sources { get; init; }

    public required IEnumerable<IBackupJobStorageSettings> Storages { get; init; }

    public required IBackupJobCompressionSettings CompressionSettings { get; init; }

    public BackupProcedureOrderEnum BackupProcedureOrder { get; init; } = BackupDefaults.BackupJobDefaults.BackupProcedureOrder;

    /// <summary>
    /// Returns null for every backup job, so none of them carries a schedule.
    /// </summary>
    public override IJobSchedule? GetSchedule() => null;
}
