/*
 * Extension methods that read a trace's progress from its nullable members. A stage counts as
 * started once its start time is set. The backup, compression, restore, download and decompression
 * stages count as finished once their success flag is set, not their finish time. The whole trace
 * and a notification instead count as finished once FinishedAt is set.
 */
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.JobRunTracer.Notification;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;

namespace Tortevik.SqlBak3.App.JobRunTracer;

public static partial class JobRunTracerUtils
{
    public static bool IsFinished(this ITraceInfo traceInfo) => traceInfo.FinishedAt != null;

    public static bool IsStarted(this INotificationTraceInfo notificationTraceInfo) => notificationTraceInfo.StartedAt != null;

    public static bool IsFinished(this INotificationTraceInfo notificationTraceInfo) => notificationTraceInfo.FinishedAt != null;

    public static bool IsBackupStarted(this IBackupTraceInfo backupTraceInfo) => backupTraceInfo.BackupStartedAt != null;

    /// <summary>
    /// A success flag of false also counts, so a failed backup is a finished one.
    /// </summary>
    public static bool IsBackupFinished(this IBackupTraceInfo backupTraceInfo) => backupTraceInfo.IsBackupSuccess != null;

    public static bool IsCompressionStarted(this IBackupTraceInfo backupTraceInfo) => backupTraceInfo.CompressionStartedAt != null;

    public static bool IsCompressionFinished(this IBackupTraceInfo backupTraceInfo) => backupTraceInfo.IsCompressionSuccess != null;

    public static bool IsRestoreFinished(this IRestoreTraceInfo restoreTraceInfo) => restoreTraceInfo.IsRestoreSuccess != null;

    public static bool IsDownloadFinished(this IDownloadTraceInfo downloadTraceInfo) => downloadTraceInfo.IsDownloadSuccess != null;

    public static bool IsDecompressionStarted(this IDownloadTraceInfo downloadTraceInfo) => downloadTraceInfo.DecompressionStartedAt != null;

    public static bool IsDecompressionFinished(this IDownloadTraceInfo downloadTraceInfo) => downloadTraceInfo.IsDecompressionSuccess != null;
}
