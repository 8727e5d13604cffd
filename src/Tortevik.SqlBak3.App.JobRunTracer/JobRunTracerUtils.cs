/*
 * Extension methods that guard and evaluate the lifecycle state of run traces for backup, restore
 * and maintenance jobs and for notifications. The Ensure methods throw DevException when a trace
 * or one of its stages is not in the expected state, so a caller can check a precondition before
 * moving a trace forward. The Is methods fold nullable success flags into plain booleans through
 * GetValueOrDefault, so a null flag counts as failure. Each EnsureAllFinished walks a job's trace
 * tree (job event handlers, then per-object children such as uploads, downloads and their files)
 * and requires every node to be finished but not successful. Each IsAllFinishedSuccessfully
 * short-circuits over the same tree and requires the key collections to be non-empty.
 */
namespace Tortevik.SqlBak3.App.JobRunTracer
{
    using System.Linq;
    using Tortevik.Common;
    using Tortevik.SqlBak3.App.Notification.Common;
    using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
    using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;
    using Tortevik.SqlBak3.App.JobRunTracer.Notification;
    using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
    using Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;

    public static partial class JobRunTracerUtils
    {
        #region ITraceInfo

        /// <summary>
        /// Throws when the trace already reports finished, letting a caller detect a second attempt
        /// to finish the same trace before it records anything.
        /// </summary>
        public static void EnsureNotFinished(this ITraceInfo traceInfo)
        {
            if (traceInfo.IsFinished())
                throw new DevException($"Trace \"{traceInfo.GetType()}\" already marked as finished.");
        }

        /// <summary>
        /// Success is read only after IsFinished has passed; with successRequired true, a null
        /// IsSuccess still reaches .Value and throws InvalidOperationException rather than
        /// DevException.
        /// </summary>
        public static void EnsureFinished(this ITraceInfo traceInfo, bool successRequired = false)
        {
            if (!traceInfo.IsFinished())
                throw new DevException($"Trace \"{traceInfo.GetType()}\" not marked as finished.");

            if (successRequired && !traceInfo.IsSuccess.Value)
                throw new DevException($"Trace \"{traceInfo.GetType()}\" marked as not succeeded.");
        }

        #endregion

        #region IJobRunTraceInfo

        /// <summary>
        /// Covers only the handlers attached directly to the job run; handlers nested under
        /// individual backups or restores are checked by the per-job EnsureAllFinished methods.
        /// </summary>
        public static void EnsureEventHandlersFinished(this IJobRunTraceInfo jobRunTraceInfo, bool successRequired)
        {
            foreach (var eventHandlerTraceInfo in jobRunTraceInfo.EventHandlers)
                eventHandlerTraceInfo.EnsureFinished(successRequired: successRequired);
        }

        #endregion

        #region BackupJob

        /// <summary>
        /// Walks the backup tree in a fixed order and stops at the first unfinished node: job event
        /// handlers first, then for each backup its backup and compression stages, each upload's
        /// files, the upload itself, the backup's event handlers, and finally the backup trace.
        /// Success is never required, so failed but finished steps pass.
        /// </summary>
        public static void EnsureAllFinished(this IBackupJobRunTraceInfo backupJobRunTraceInfo)
        {
            backupJobRunTraceInfo.EnsureEventHandlersFinished(successRequired: false);

            foreach (var backupTraceInfo in backupJobRunTraceInfo.Backups)
            {
                backupTraceInfo.EnsureBackupAndCompressionFinished(successRequired: false);
                foreach (var uploadTraceInfo in backupTraceInfo.Uploads)
                {
                    // Files are checked before their parent upload, so an unfinished file is
                    // reported ahead of the upload that contains it.
                    foreach (var uploadFileTraceInfo in uploadTraceInfo.Files)
                        uploadFileTraceInfo.EnsureFinished(successRequired: false);

                    uploadTraceInfo.EnsureFinished(successRequired: false);
                }
                foreach (var eventHandlerTraceInfo in backupTraceInfo.EventHandlers)
                    eventHandlerTraceInfo.EnsureFinished(successRequired: false);

                backupTraceInfo.EnsureFinished(successRequired: false);
            }
        }

        /// <summary>
        /// Short-circuits left to right. Empty event handlers pass, because All is true on an empty
        /// sequence, but a run with zero backups fails. Example: backups whose IsSuccess values are
        /// true, true and null give false, because GetValueOrDefault turns null into false.
        /// </summary>
        public static bool IsAllFinishedSuccessfully(this IBackupJobRunTraceInfo backupJobRunTraceInfo) =>
            backupJobRunTraceInfo.EventHandlers.All(p => p.IsSuccess.GetValueOrDefault()) &&
            backupJobRunTraceInfo.Backups.Any() &&
            backupJobRunTraceInfo.Backups.All(p => p.IsSuccess.GetValueOrDefault()) &&
            backupJobRunTraceInfo.Backups.All(p => p.IsAllFinishedSuccessfully());

        /// <summary>
        /// Pairs with EnsureBackupNotStarted so a caller can check the backup stage is open before
        /// updating it.
        /// </summary>
        public static void EnsureBackupStarted(this IBackupTraceInfo backupTraceInfo)
        {
            if (!backupTraceInfo.IsBackupStarted())
                throw new DevException("Object backup not started.");
        }

        public static void EnsureBackupNotStarted(this IBackupTraceInfo backupTraceInfo)
        {
            if (backupTraceInfo.IsBackupStarted())
                throw new DevException("Object backup already started.");
        }

        /// <summary>
        /// Guard against finishing the backup stage twice.
        /// </summary>
        public static void EnsureBackupNotFinished(this IBackupTraceInfo backupTraceInfo)
        {
            if (backupTraceInfo.IsBackupFinished())
                throw new DevException("Object backup already finished.");
        }

        /// <summary>
        /// As in EnsureFinished, a finished stage with a null IsBackupSuccess makes .Value throw
        /// InvalidOperationException when success is required.
        /// </summary>
        public static void EnsureBackupFinished(this IBackupTraceInfo backupTraceInfo, bool successRequired)
        {
            if (!backupTraceInfo.IsBackupFinished())
                throw new DevException("Object backup not finished.");

            if (successRequired && !backupTraceInfo.IsBackupSuccess.Value)
                throw new DevException("Object backup not succeeded.");
        }

        /// <summary>
        /// Compression guards mirror the backup stage guards and use the compression flags on the
        /// same trace.
        /// </summary>
        public static void EnsureCompressionNotStarted(this IBackupTraceInfo backupTraceInfo)
        {
            if (backupTraceInfo.IsCompressionStarted())
                throw new DevException("Object backup compression already started.");
        }

        public static void EnsureCompressionStarted(this IBackupTraceInfo backupTraceInfo)
        {
            if (!backupTraceInfo.IsCompressionStarted())
                throw new DevException("Object backup compression not started.");
        }

        public static void EnsureCompressionNotFinished(this IBackupTraceInfo backupTraceInfo)
        {
            if (backupTraceInfo.IsCompressionFinished())
                throw new DevException("Object backup compression already finished.");
        }

        /// <summary>
        /// The same .Value rule as EnsureBackupFinished applies to IsCompressionSuccess.
        /// </summary>
        public static void EnsureCompressionFinished(this IBackupTraceInfo backupTraceInfo, bool successRequired)
        {
            if (!backupTraceInfo.IsCompressionFinished())
                throw new DevException("Object backup compression not finished.");

            if (successRequired && !backupTraceInfo.IsCompressionSuccess.Value)
                throw new DevException("Object backup compression not succeed.");
        }

        /// <summary>
        /// A stage that never started is skipped, so a backup trace with neither stage started
        /// passes this check; IsBackupAndCompressionSuccess, by contrast, fails it.
        /// </summary>
        public static void EnsureBackupAndCompressionFinished(this IBackupTraceInfo backupTraceInfo, bool successRequired)
        {
            if (backupTraceInfo.IsBackupStarted())
                backupTraceInfo.EnsureBackupFinished(successRequired: successRequired);

            if (backupTraceInfo.IsCompressionStarted())
                backupTraceInfo.EnsureCompressionFinished(successRequired: successRequired);
        }

        /// <summary>
        /// The backup stage is mandatory and compression is optional. Example: backup succeeded and
        /// compression not started gives true; compression started with IsCompressionSuccess null
        /// gives false; backup not started gives false whatever compression holds.
        /// </summary>
        public static bool IsBackupAndCompressionSuccess(this IBackupTraceInfo backupTraceInfo) =>
            backupTraceInfo.IsBackupStarted() &&
            backupTraceInfo.IsBackupSuccess.GetValueOrDefault() &&
            (!backupTraceInfo.IsCompressionStarted() || backupTraceInfo.IsCompressionSuccess.GetValueOrDefault());

        /// <summary>
        /// Uploads count as started as soon as any upload trace exists, finished or not.
        /// </summary>
        public static bool IsUploadsStarted(this IBackupTraceInfo backupTraceInfo) => backupTraceInfo.Uploads.Any();

        public static void EnsureUploadsNotStarted(this IBackupTraceInfo backupTraceInfo)
        {
            if (backupTraceInfo.IsUploadsStarted())
                throw new DevException("Object backup upload already started.");
        }

        /// <summary>
        /// With successRequired false, no uploads at all passes. With true, at least one upload
        /// must exist and each must be finished and successful. Files of each upload are not
        /// checked here.
        /// </summary>
        public static void EnsureUploadsFinished(this IBackupTraceInfo backupTraceInfo, bool successRequired)
        {
            if (successRequired && !backupTraceInfo.IsUploadsStarted())
                throw new DevException("Object backup uploads not started.");

            foreach (var uploadTraceInfo in backupTraceInfo.Uploads)
                uploadTraceInfo.EnsureFinished(successRequired: successRequired);
        }

        /// <summary>
        /// True when at least one upload has IsSuccess true; an empty upload list gives false.
        /// </summary>
        public static bool IsAnyUploadSuccess(this IBackupTraceInfo backupTraceInfo) =>
            backupTraceInfo.Uploads.Where(p => p.IsSuccess.GetValueOrDefault()).Any();

        /// <summary>
        /// Requires at least one upload, each flagged successful, and each having at least one file
        /// with every file successful. Example: two uploads both successful, one with no files,
        /// gives false.
        /// </summary>
        public static bool IsUploadsSuccess(this IBackupTraceInfo backupTraceInfo) =>
            backupTraceInfo.Uploads.Any() &&
            backupTraceInfo.Uploads.All(p => p.IsSuccess.GetValueOrDefault()) &&
            backupTraceInfo.Uploads.All(p => p.IsAllFinishedSuccessfully());

        /// <summary>
        /// Vacuously true when the backup has no event handlers.
        /// </summary>
        public static bool IsEventHandlersSuccess(this IBackupTraceInfo backupTraceInfo) =>
            backupTraceInfo.EventHandlers.All(p => p.IsSuccess.GetValueOrDefault());

        /// <summary>
        /// Same loop as the job-level overload, but over the handlers of one backup.
        /// </summary>
        public static void EnsureEventHandlersFinished(this IBackupTraceInfo backupTraceInfo, bool successRequired)
        {
            foreach (var eventHandlerTraceInfo in backupTraceInfo.EventHandlers)
                eventHandlerTraceInfo.EnsureFinished(successRequired: successRequired);
        }

        /// <summary>
        /// A backup with no event handlers can succeed, but one with no uploads cannot, because
        /// IsUploadsSuccess needs a non-empty list.
        /// </summary>
        public static bool IsAllFinishedSuccessfully(this IBackupTraceInfo backupTraceInfo) =>
            backupTraceInfo.IsBackupAndCompressionSuccess() &&
            backupTraceInfo.IsUploadsSuccess() &&
            backupTraceInfo.IsEventHandlersSuccess();

        /// <summary>
        /// An upload with no files is never successful, even if its own flag is true.
        /// </summary>
        public static bool IsAllFinishedSuccessfully(this IUploadTraceInfo uploadTraceInfo) =>
            uploadTraceInfo.Files.Any() &&
            uploadTraceInfo.Files.All(p => p.IsSuccess.GetValueOrDefault());

        #endregion

        #region RestoreJob

        /// <summary>
        /// Unlike the backup walk, each restore trace is checked before its children. Then each
        /// download has its files checked, then the download stage, then decompression only if it
        /// started, and last the restore's event handlers. Success is never required.
        /// </summary>
        public static void EnsureAllFinished(this IRestoreJobRunTraceInfo restoreJobRunTraceInfo)
        {
            restoreJobRunTraceInfo.EnsureEventHandlersFinished(successRequired: false);

            foreach (var restoreTraceInfo in restoreJobRunTraceInfo.Restores)
            {
                restoreTraceInfo.EnsureFinished(successRequired: false);
                foreach (var downloadTraceInfo in restoreTraceInfo.Downloads)
                {
                    foreach (var downloadFileTraceInfo in downloadTraceInfo.Files)
                        downloadFileTraceInfo.EnsureFinished(successRequired: false);
                    downloadTraceInfo.EnsureDownloadFinished(successRequired: false);
                    if (downloadTraceInfo.IsDecompressionStarted())
                        downloadTraceInfo.EnsureDecompressionFinished(successRequired: false);
                }
                foreach (var eventHandlerTraceInfo in restoreTraceInfo.EventHandlers)
                    eventHandlerTraceInfo.EnsureFinished(successRequired: false);
            }
        }

        /// <summary>
        /// Same shape as the backup job check: a run with zero restores fails, while zero job event
        /// handlers pass.
        /// </summary>
        public static bool IsAllFinishedSuccessfully(this IRestoreJobRunTraceInfo restoreJobRunTraceInfo) =>
            restoreJobRunTraceInfo.EventHandlers.All(p => p.IsSuccess.GetValueOrDefault()) &&
            restoreJobRunTraceInfo.Restores.Any() &&
            restoreJobRunTraceInfo.Restores.All(p => p.IsSuccess.GetValueOrDefault()) &&
            restoreJobRunTraceInfo.Restores.All(p => p.IsAllFinishedSuccessfully());

        public static void EnsureRestoreNotFinished(this IRestoreTraceInfo restoreTraceInfo)
        {
            if (restoreTraceInfo.IsRestoreFinished())
                throw new DevException("Restore finished.");
        }

        /// <summary>
        /// Reads IsRestoreSuccess.Value only after the finished check, so a null value throws
        /// InvalidOperationException when success is required.
        /// </summary>
        public static void EnsureRestoreFinished(this IRestoreTraceInfo restoreTraceInfo, bool successRequired)
        {
            if (!restoreTraceInfo.IsRestoreFinished())
                throw new DevException("Restore not finished.");

            if (successRequired && !restoreTraceInfo.IsRestoreSuccess.Value)
                throw new DevException("Object restore not succeeded.");
        }

        /// <summary>
        /// A restore counts as started once any restore point exists.
        /// </summary>
        public static void EnsureRestorePointsNotStarted(this IRestoreTraceInfo restoreTraceInfo)
        {
            if (restoreTraceInfo.RestorePoints.Any())
                throw new DevException("Object restore already started.");
        }

        public static void EnsureDownloadsStarted(this IRestoreTraceInfo restoreTraceInfo)
        {
            // Throws when no download trace has been added yet.
            if (!restoreTraceInfo.Downloads.Any())
                throw new DevException("Downloads not started.");
        }

        /// <summary>
        /// Checks only the download stage of each download; decompression state and per-file traces
        /// are not examined here.
        /// </summary>
        public static void EnsureDownloadsFinished(this IRestoreTraceInfo restoreTraceInfo)
        {
            foreach (var downloadTraceInfo in restoreTraceInfo.Downloads)
                downloadTraceInfo.EnsureDownloadFinished(successRequired: false);
        }

        public static bool IsEventHandlersSuccess(this IRestoreTraceInfo restoreTraceInfo) =>
            restoreTraceInfo.EventHandlers.All(p => p.IsSuccess.GetValueOrDefault());

        /// <summary>
        /// Needs at least one restore point, every point successful, the restore's own flag true,
        /// and all its event handlers successful; a null flag anywhere counts as failure.
        /// </summary>
        public static bool IsAllFinishedSuccessfully(this IRestoreTraceInfo restoreTraceInfo) =>
            restoreTraceInfo.RestorePoints.Any() &&
            restoreTraceInfo.RestorePoints.All(p => p.IsSuccess.GetValueOrDefault()) &&
            restoreTraceInfo.IsRestoreSuccess.GetValueOrDefault() &&
            restoreTraceInfo.IsEventHandlersSuccess();

        public static void EnsureDownloadNotFinished(this IDownloadTraceInfo downloadTraceInfo)
        {
            if (downloadTraceInfo.IsDownloadFinished())
                throw new DevException("Object download already finished.");
        }

        /// <summary>
        /// Same finished-then-success order as the other stage guards, with the same .Value
        /// behaviour on a null IsDownloadSuccess.
        /// </summary>
        public static void EnsureDownloadFinished(this IDownloadTraceInfo downloadTraceInfo, bool successRequired)
        {
            if (!downloadTraceInfo.IsDownloadFinished())
                throw new DevException("Object download not finished.");

            if (successRequired && !downloadTraceInfo.IsDownloadSuccess.Value)
                throw new DevException("Object download not succeeded.");
        }

        /// <summary>
        /// Decompression guards mirror the download guards but use the decompression flags of the
        /// same trace.
        /// </summary>
        public static void EnsureDecompressionNotStarted(this IDownloadTraceInfo downloadTraceInfo)
        {
            if (downloadTraceInfo.IsDecompressionStarted())
                throw new DevException("Object decompression started.");
        }

        public static void EnsureDecompressionStarted(this IDownloadTraceInfo downloadTraceInfo)
        {
            if (!downloadTraceInfo.IsDecompressionStarted())
                throw new DevException("Object decompression not started.");
        }

        public static void EnsureDecompressionNotFinished(this IDownloadTraceInfo downloadTraceInfo)
        {
            if (downloadTraceInfo.IsDecompressionFinished())
                throw new DevException("Object decompression already finished.");
        }

        public static void EnsureDecompressionFinished(this IDownloadTraceInfo downloadTraceInfo, bool successRequired)
        {
            if (!downloadTraceInfo.IsDecompressionFinished())
                throw new DevException("Object decompression not finished.");

            if (successRequired && !downloadTraceInfo.IsDecompressionSuccess.Value)
                throw new DevException("Object decompression not succeed.");
        }

        /// <summary>
        /// The download stage must always be finished; decompression is checked only when it has
        /// started, so downloads without decompression pass.
        /// </summary>
        public static void EnsureDownloadAndDecompressionFinished(this IDownloadTraceInfo downloadTraceInfo, bool successRequired)
        {
            downloadTraceInfo.EnsureDownloadFinished(successRequired: successRequired);
            if (downloadTraceInfo.IsDecompressionStarted())
                downloadTraceInfo.EnsureDecompressionFinished(successRequired: successRequired);
        }

        /// <summary>
        /// Reaches up through the parent Restore and looks for a restore point whose Download
        /// compares equal with == to this download trace; no match means the point has not started.
        /// </summary>
        public static bool IsRestorePointStarted(this IDownloadTraceInfo downloadTraceInfo) =>
            downloadTraceInfo.Restore.RestorePoints.Where(p => p.Download == downloadTraceInfo).Any();

        /// <summary>
        /// Guard so a second restore point is not started for the same download.
        /// </summary>
        public static void EnsureRestorePointNotStarted(this IDownloadTraceInfo downloadTraceInfo)
        {
            if (downloadTraceInfo.IsRestorePointStarted())
                throw new DevException("Object restore point already started.");
        }

        /// <summary>
        /// A download with no files is not successful; each file needs IsSuccess true.
        /// </summary>
        public static bool IsAllFilesFinishedSuccessfully(this IDownloadTraceInfo downloadTraceInfo) =>
            downloadTraceInfo.Files.Any() &&
            downloadTraceInfo.Files.All(p => p.IsSuccess.GetValueOrDefault());

        #endregion

        #region MaintenanceJob

        /// <summary>
        /// Job event handlers are checked first, then every maintenance handler must be finished;
        /// success is not required.
        /// </summary>
        public static void EnsureAllFinished(this IMaintenanceJobRunTraceInfo maintenanceJobRunTraceInfo)
        {
            maintenanceJobRunTraceInfo.EnsureEventHandlersFinished(successRequired: false);

            foreach (var maintenanceHandlerTraceInfo in maintenanceJobRunTraceInfo.MaintenanceHandlers)
                maintenanceHandlerTraceInfo.EnsureFinished(successRequired: false);
        }

        /// <summary>
        /// Needs at least one maintenance handler and every handler successful; zero event handlers
        /// pass, but zero maintenance handlers fail.
        /// </summary>
        public static bool IsAllFinishedSuccessfully(this IMaintenanceJobRunTraceInfo maintenanceJobRunTraceInfo) =>
            maintenanceJobRunTraceInfo.EventHandlers.All(p => p.IsSuccess.GetValueOrDefault()) &&
            maintenanceJobRunTraceInfo.MaintenanceHandlers.Any() &&
            maintenanceJobRunTraceInfo.MaintenanceHandlers.All(p => p.IsSuccess.GetValueOrDefault());

        #endregion

        #region Notification

        /// <summary>
        /// Notification guards rely on IsStarted and IsFinished from the notification trace and
        /// throw DevException when the state does not match.
        /// </summary>
        public static void EnsureStarted(this INotificationTraceInfo notificationTraceInfo)
        {
            if (!notificationTraceInfo.IsStarted())
                throw new DevException("Notification not started.");
        }

        public static void EnsureNotStarted(this INotificationTraceInfo notificationTraceInfo)
        {
            if (notificationTraceInfo.IsStarted())
                throw new DevException("Notification already started.");
        }

        public static void EnsureNotFinished(this INotificationTraceInfo notificationTraceInfo)
        {
            if (notificationTraceInfo.IsFinished())
                throw new DevException("Notification already finished.");
        }

        #endregion
    }
}
