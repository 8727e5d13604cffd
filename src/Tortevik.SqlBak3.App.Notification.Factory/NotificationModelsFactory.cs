/*
 * Builds job-run report notification models for backup, restore and maintenance jobs from a job's
 * settings, its run trace and its log records. The public entry point picks a per-kind builder by
 * matching the settings type together with the trace type, and any other pairing throws. Each
 * builder runs the same steps in order. It checks the trace is finished, then walks the configured
 * sources and attaches the trace results whose id matches each source. It then resolves every
 * storage reference against the job's own storages. Finally it turns log records at Info level and
 * above into time-ordered log items, using the shared template provider and the optional value
 * formatter.
 */
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.App.Notification.Models;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.JobRunTracer;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.Common;

namespace Tortevik.SqlBak3.App.Notification.Factory
{
    /// <summary>
    /// Holds no per-call state beyond the two injected collaborators, so one instance can build
    /// models for any number of runs; every builder passes both collaborators unchanged into each
    /// log item it creates.
    /// </summary>
    internal class NotificationModelsFactory : INotificationModelsFactory
    {
        /// <summary>
        /// Passed to every JobRunLogItem built from a log record; the factory itself never calls
        /// it.
        /// </summary>
        private readonly IJobRunLogMessageTemplateProvider _messageTemplateProvider;
        /// <summary>
        /// May be null, and is handed to each JobRunLogItem as is, so the null case is decided by
        /// JobRunLogItem rather than here.
        /// </summary>
        private readonly IJobRunLogParameterValueFormatter? _parameterValueFormatter;

        /// <summary>
        /// The formatter parameter defaults to null, so callers that only supply a template
        /// provider still get a working factory.
        /// </summary>
        public NotificationModelsFactory(IJobRunLogMessageTemplateProvider messageTemplateProvider, IJobRunLogParameterValueFormatter? parameterValueFormatter = null)
        {
            _messageTemplateProvider = messageTemplateProvider;
            _parameterValueFormatter = parameterValueFormatter;
        }

        /// <summary>
        /// The switch needs both the settings and the trace to be of the same job kind. For
        /// example, backup settings with a restore trace fail the first guard. They move on to the
        /// later arms and reach the DevException unless the settings object also matches one of
        /// those arms. The explicit casts after each guard are safe because the arm's type pattern
        /// and its when clause have already checked both types.
        /// </summary>
        public JobRunReportNotificationModel GetJobRunReportNotificationModel(IJobSettings jobSettings, IJobRunTraceInfo traceInfo, IEnumerable<IJobRunLogRecord> logRecords)
        {
            return jobSettings switch
                   {
                       IBackupJobSettings when traceInfo is IBackupJobRunTraceInfo     => GetBackupJobRunReportNotificationModel((IBackupJobSettings)jobSettings, (IBackupJobRunTraceInfo)traceInfo, logRecords),
                       IRestoreJobSettings when traceInfo is IRestoreJobRunTraceInfo   => GetRestoreJobRunReportNotificationModel((IRestoreJobSettings)jobSettings, (IRestoreJobRunTraceInfo)traceInfo, logRecords),
                       IMaintenanceJobSettings when traceInfo is IMaintenanceJobRunTraceInfo => GetMaintenanceJobRunReportNotificationModel((IMaintenanceJobSettings)jobSettings, (IMaintenanceJobRunTraceInfo)traceInfo, logRecords),
                       _ => throw new DevException("Can't create notification model.")
                   };
        }

        /// <summary>
        /// Builds the backup report: one item per configured source, each holding that source's
        /// backups, and each backup holding its uploads with names resolved from the job's
        /// storages.
        /// </summary>
        protected BackupJobRunReportNotificationModel GetBackupJobRunReportNotificationModel(IBackupJobSettings jobSettings, IBackupJobRunTraceInfo traceInfo, IEnumerable<IJobRunLogRecord> logRecords)
        {
            // Runs before any mapping, so an unfinished trace is rejected before work is done; the
            // FinishedAt and IsSuccess reads at the end depend on a finished trace.
            JobRunTracerUtils.EnsureFinished(traceInfo);

            // Backups are matched to sources by SourceId. With sources A and B and traced backups
            // tagged A, A and C, item A gets two backups, B gets an empty array, and the C backup
            // appears nowhere. BackupType falls back to RequestedBackupType when the actual type
            // is null. Every level is materialised with ToArray, so the storage lookup and its
            // exception run inside this call.
            var sources = jobSettings.Sources.Select(s => new BackupSourceItem(s.UniqueId) // source with same onfiguration may be included in multiple jobs, but has same UniqueId.
                                                          {
                                                              SourceType = s.SourceType,
                                                              SourceName = s.SourceName,
                                                              
                                                              Backups = traceInfo.Backups.Where(b => b.SourceId == s.UniqueId).Select(b => new BackupJobRunReportNotificationModel.BackupItem
                                                                                                                                          {
                                                                                                                                              IsSuccess      = JobRunTracerUtils.IsBackupAndCompressionSuccess(b),
                                                                                                                                              BackupType     = b.BackupType ?? b.RequestedBackupType,
                                                                                                                                              ObjectName     = b.ObjectName,
                                                                                                                                              BackupSize     = b.BackupSize,
                                                                                                                                              CompressedSize = b.ArchiveSize,

                                                                                                                                              Uploads = b.Uploads.Select(u =>
                                                                                                                                                                         {
                                                                                                                                                                             // FirstOrDefault takes the first storage whose
                                                                                                                                                                             // UniqueId matches. An upload that points at a
                                                                                                                                                                             // storage not in this job's settings stops the whole
                                                                                                                                                                             // model build with a DevException naming that id.
                                                                                                                                                                             var storageSettings = jobSettings.Storages.Where(d => d.UniqueId == u.StorageId).FirstOrDefault() ?? throw new DevException($"Storage not found in job settings. StorageId: \"{u.StorageId}\".");

                                                                                                                                                                             // An upload whose IsSuccess is null is reported as
                                                                                                                                                                             // failed, so a result that was never recorded never
                                                                                                                                                                             // shows as success.
                                                                                                                                                                             return new BackupJobRunReportNotificationModel.UploadItem
                                                                                                                                                                                    {
                                                                                                                                                                                        StorageType = storageSettings.StorageType,
                                                                                                                                                                                        StorageName = storageSettings.StorageName,
                                                                                                                                                                                        IsSuccess = u.IsSuccess ?? false,
                                                                                                                                                                                    };
                                                                                                                                                                         }).ToArray()
                                                                                                                                          }).ToArray()
                                                          }).ToArray();

            // Keeps only records at Info level or above, which relies on the enum's numeric order.
            // OrderBy is a stable sort, so records with equal timestamps keep their input order.
            // ToArray builds each JobRunLogItem once here rather than on every enumeration.
            var logs = logRecords.Where(p => p.LogLevel >= JobRunLogLevelEnum.Info).OrderBy(p => p.Timestamp).Select(p => new JobRunLogItem(p, _messageTemplateProvider, _parameterValueFormatter)).ToArray();

            // Null JobName and JobId become empty strings. The ! and .Value on FinishedAt and
            // IsSuccess assume the trace is finished; if either were still null, .Value would
            // throw InvalidOperationException.
            return new BackupJobRunReportNotificationModel(sources, logs)
                   {
                       JobName       = jobSettings.JobName ?? String.Empty,
                       JobId         = jobSettings.JobId ?? String.Empty,
                       JobRunId      = traceInfo.JobRunId,
                       StartedAt     = traceInfo.StartedAt,
                       FinishedAt    = traceInfo.FinishedAt!.Value,
                       IsSuccess     = traceInfo.IsSuccess!.Value,
                   };
        }

        /// <summary>
        /// Builds the restore report: one item per configured source used as a restore target, each
        /// holding its restores, and each restore holding its restore points with storage names
        /// resolved from the job's storages.
        /// </summary>
        protected RestoreJobRunReportNotificationModel GetRestoreJobRunReportNotificationModel(IRestoreJobSettings jobSettings, IRestoreJobRunTraceInfo traceInfo, IEnumerable<IJobRunLogRecord> logRecords)
        {
            // Same early finished-trace check as the backup builder, guarding the null-forgiving
            // reads at the end.
            JobRunTracerUtils.EnsureFinished(traceInfo);

            // Restores are matched to sources by TargetId, and a null IsRestoreSuccess is reported
            // as failure. Unlike the backup builder, no ToArray follows the restores Select. So
            // nothing here forces the storage lookup below, and when it and its DevException run
            // depends on when that sequence is enumerated.
            var targets = jobSettings.Sources.Select(s => new RestoreTargetItem(s.UniqueId) // source with same onfiguration may be included in multiple jobs, but has same UniqueId.
                                                          {
                                                              SourceType = s.SourceType,
                                                              SourceName = s.SourceName,

                                                              Restores = traceInfo.Restores.Where(r => r.TargetId == s.UniqueId).Select(r => new RestoreJobRunReportNotificationModel.RestoreItem
                                                                                                                                             {
                                                                                                                                                 IsSuccess = r.IsRestoreSuccess ?? false,
                                                                                                                                                 IsVerifyOnly = r.IsVerifyOnly,
                                                                                                                                                 SourceObjectName = r.SourceObjectName,
                                                                                                                                                 TargetObjectName = r.TargetObjectName,

                                                                                                                                                 RestorePoints = r.RestorePoints.Select(rp =>
                                                                                                                                                                                        {
                                                                                                                                                                                            // The storage is found through the restore point's
                                                                                                                                                                                            // Download record. A StorageId missing from the
                                                                                                                                                                                            // job's storages raises a DevException naming it. If
                                                                                                                                                                                            // several storages share the id, the first one wins.
                                                                                                                                                                                            var storageSettings = jobSettings.Storages.Where(u => u.UniqueId == rp.Download.StorageId).FirstOrDefault() ?? throw new DevException($"Storage not found in job settings. StorageId: \"{rp.Download.StorageId}\".");

                                                                                                                                                                                            // Backup type and time come from the download that
                                                                                                                                                                                            // fed this restore point, while type and name come
                                                                                                                                                                                            // from the matched storage settings; a null
                                                                                                                                                                                            // IsSuccess becomes false.
                                                                                                                                                                                            return new RestoreJobRunReportNotificationModel.RestorePointItem
                                                                                                                                                                                                   {
                                                                                                                                                                                                       IsSuccess = rp.IsSuccess ?? false,
                                                                                                                                                                                                       BackupType = rp.Download.BackupType,
                                                                                                                                                                                                       BackupAt = rp.Download.BackupAt,

                                                                                                                                                                                                       StorageType = storageSettings.StorageType,
                                                                                                                                                                                                       StorageName = storageSettings.StorageName,
                                                                                                                                                                                                   };
                                                                                                                                                                                        }).ToArray()
                                                                                                                                             })
                                                          }).ToArray();

            // Same log selection as the backup builder: Info and above, stably ordered by
            // Timestamp, materialised once.
            var logs = logRecords.Where(p => p.LogLevel >= JobRunLogLevelEnum.Info).OrderBy(p => p.Timestamp).Select(p => new JobRunLogItem(p, _messageTemplateProvider, _parameterValueFormatter)).ToArray();

            // JobName is passed through without the empty-string fallback the backup builder
            // applies, while JobId still falls back to String.Empty; FinishedAt and IsSuccess are
            // read with .Value as in the other builders.
            return new RestoreJobRunReportNotificationModel(targets, logs)
                   {
                       JobName       = jobSettings.JobName,
                       JobId         = jobSettings.JobId ?? String.Empty,
                       JobRunId      = traceInfo.JobRunId,
                       StartedAt     = traceInfo.StartedAt,
                       FinishedAt    = traceInfo.FinishedAt!.Value,
                       IsSuccess     = traceInfo.IsSuccess!.Value,
                   };
        }

        /// <summary>
        /// Builds the maintenance report: one item per configured source, each listing the
        /// maintenance handlers traced for it with their type and outcome.
        /// </summary>
        protected MaintenanceJobRunReportNotificationModel GetMaintenanceJobRunReportNotificationModel(IMaintenanceJobSettings jobSettings, IMaintenanceJobRunTraceInfo traceInfo, IEnumerable<IJobRunLogRecord> logRecords)
        {
            // Same early finished-trace check, needed before the .Value reads on FinishedAt and
            // IsSuccess below.
            JobRunTracerUtils.EnsureFinished(traceInfo);

            // Handlers are matched to sources by SourceId. A null IsSuccess is reported as false,
            // and handlers whose SourceId matches no configured source are left out. The inner
            // Select is not followed by ToArray, so it stays a deferred query here.
            var sources = jobSettings.Sources.Select(s => new MaintenanceSourceItem(s.UniqueId) // source with same onfiguration may be included in multiple jobs, but has same UniqueId.
                                                          {
                                                              SourceType = s.SourceType,
                                                              SourceName = s.SourceName,

                                                              MaintenanceHandlers = traceInfo.MaintenanceHandlers.Where(r => r.SourceId == s.UniqueId).Select(r => new MaintenanceJobRunReportNotificationModel.MaintenanceHandlerItem
                                                                                                                                                                   {
                                                                                                                                                                       IsSuccess = r.IsSuccess ?? false,
                                                                                                                                                                       MaintenanceHandlerType = r.MaintenanceHandlerType,
                                                                                                                                                                   })
                                                          }).ToArray();

            // Same log selection as the other builders: Info and above, stably ordered by
            // Timestamp, materialised once.
            var logs = logRecords.Where(p => p.LogLevel >= JobRunLogLevelEnum.Info).OrderBy(p => p.Timestamp).Select(p => new JobRunLogItem(p, _messageTemplateProvider, _parameterValueFormatter)).ToArray();

            // As in the restore builder, JobName is passed as is and only JobId is coalesced to
            // String.Empty; the run id and start time come straight from the trace.
            return new MaintenanceJobRunReportNotificationModel(sources, logs)
                   {
                       JobName = jobSettings.JobName,
                       JobId = jobSettings.JobId ?? String.Empty,
                       JobRunId = traceInfo.JobRunId,
                       StartedAt = traceInfo.StartedAt,
                       FinishedAt = traceInfo.FinishedAt!.Value,
                       IsSuccess = traceInfo.IsSuccess!.Value,
                   };
        }
    }
}
