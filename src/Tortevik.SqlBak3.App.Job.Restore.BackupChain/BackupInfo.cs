/*
 * Describes one backup to restore: its type, when it was taken, its download trace info, and a
 * get-only file list that starts empty and is filled in place.
 */
using System;
using System.Collections.Generic;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Job.Restore.BackupChain;

internal class BackupInfo()
{
	public BackupTypeEnum BackupType { get; set; }
	public DateTimeOffset BackupAt { get; set; }
	public required IDownloadTraceInfo DownloadTraceInfo { get; set; }
	public List<string> BackupFiles { get; } = new();
}
