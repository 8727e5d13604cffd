namespace Tortevik.SqlBak3.App.Job.Common.Schedule;

/// <summary>
/// When a job runs by itself. The command-line program has no scheduler: its jobs have none.
/// </summary>
public interface IJobSchedule;

public interface IRestoreJobSchedule : IJobSchedule;
