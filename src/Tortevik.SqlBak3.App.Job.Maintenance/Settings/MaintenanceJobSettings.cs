/*
 * Holds a maintenance job's settings: the base constructor fixes the job type to maintenance, the
 * sources must be given at initialization, and GetSchedule gives null, so the job has no schedule
 * of its own.
 */
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.Job.Common.Schedule;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Job.Maintenance.Settings;

public class MaintenanceJobSettings : AbstractJobSettings, IMaintenanceJobSettings
{
    public MaintenanceJobSettings() : base(JobTypeEnum.Maintenance)
    {
    }

    public required IEnumerable<IMaintenanceJobSourceSettings> Sources { get; init; }

    public override IJobSchedule? GetSchedule() => null;
}
