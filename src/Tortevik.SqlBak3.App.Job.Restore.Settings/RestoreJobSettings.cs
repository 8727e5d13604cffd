/*
 * Restore job settings register the restore job type with the base class. They carry required
 * sources, storages and decompression settings, plus an optional restore schedule.
 */
using System.Collections.Generic;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Job.Common.Schedule;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Job.Restore.Settings;

public class RestoreJobSettings : AbstractJobSettings, IRestoreJobSettings
{
	public RestoreJobSettings() : base(JobTypeEnum.Restore)
	{
	}

	public required IEnumerable<IRestoreJobSourceSettings> Sources { get; init; }
	
	public required IEnumerable<IRestoreJobStorageSettings> Storages { get; init; }
	
	public required IRestoreJobDecompressionSettings DecompressionSettings { get; init; }
	
	public IRestoreJobSchedule? Schedule { get; init; }

	/// <summary>
	/// Exposes the restore schedule through the general job schedule API, or returns null when no
	/// schedule was set.
	/// </summary>
	public override IJobSchedule? GetSchedule() => Schedule;
}
