/*
 * Backs up every object of every source of a backup job and delivers each backup to the job's
 * storages. DoRunAsync opens one handler per storage for the whole run, works through the sources
 * in order, saves the run's backup statistics, and disposes the storage handlers even when it
 * fails. For each object, BackupObjectAsync runs the before-backup handlers, the backup, the
 * after-backup handlers, compression, upload and the after-uploads handlers, all traced under one
 * backup operation. UploadAsync tries the regular storages first and the emergency ones only when
 * a regular upload fails or there is no regular storage. It then cleans up old backups on each
 * storage that took the files. A failure of one object or storage is logged and traced, and the
 * run goes on.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.EventHandler;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.JobRunTracer;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.Cleanup;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Cleanup;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.TemporaryObjects;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Job.Runner;

/// <summary>
/// Runs a backup job: each object of each source is backed up, compressed when the job asks for it, uploaded to the storages
/// of its backup kind (the emergency ones only when a regular upload fails) and the storages' older backups are cleaned up.
/// </summary>
public class BackupJobRunner(IServiceProvider serviceProvider) : AbstractJobRunner<IBackupJobRunTracer, IBackupJobRunTraceInfo>(serviceProvider)
{
    /// <summary>
    /// Set at the start of DoRunAsync; the per-object methods read it for the rest of the run.
    /// </summary>
    private IBackupJobSettings _jobSettings = null!;
    private IBackupJobRunParams _jobRunParams = null!;
    /// <summary>
    /// Each storage's settings are paired with a handler that is created once and shared by every
    /// object's upload and cleanup.
    /// </summary>
    private readonly List<(IBackupJobStorageSettings Settings, IStorageObjectsHandler Handler)> _storages = [];

    protected override async Task DoRunAsync(IJobSettings jobSettings, IJobRunParams jobRunParams, CancellationToken cancellationToken)
    {
        // Settings or parameters of another job type throw InvalidCastException, which RunAsync
        // reports as an interrupted job.
        _jobSettings = (IBackupJobSettings)jobSettings;
        _jobRunParams = (IBackupJobRunParams)jobRunParams;
        try
        {
            var storageHandlerFactory = ServiceProvider.GetRequiredService<IStorageObjectsHandlerFactory>();
            // The handlers are created before any backup. A storage whose handler cannot be
            // created aborts the whole job, and the finally block disposes the handlers already
            // added.
            foreach (var storage in _jobSettings.Storages)
            {
                _storages.Add((storage, storageHandlerFactory.CreateHandler(storage)));
            }
            // A source's own errors are caught inside BackupSourceAsync, so the following sources
            // still run.
            foreach (var source in _jobSettings.Sources)
            {
                await BackupSourceAsync(source, cancellationToken).ConfigureAwait(false);
            }
            // The successful backups, for the next incremental ones (MySQL binary logs).
            await ServiceProvider.GetRequiredService<BackupStatistics>().SaveAsync(JobRun, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Runs even when a source or the statistics step throws, so no storage handler is left
            // open.
            _storages.ForEach(p => p.Handler.Dispose());
        }
    }

    private async Task BackupSourceAsync(IBackupJobSourceSettings source, CancellationToken cancellationToken)
    {
        ISourceObjectsHandler handler;
        List<(SourceObject Object, IObjectBackupSettings Settings)> objects;
        try
        {
            handler = SourceObjectsHandlerFactory.CreateHandler(source, _jobSettings);
            // Objects listed explicitly come first, each with its own settings. Their SourceObject
            // is built from the name alone.
            objects = source.GetObjects().Select(p => ((SourceObject)new CommonSourceObject(p.Name), p)).ToList();
            // Only when object types are given is the server asked for its objects. Without types,
            // the run backs up just the listed objects.
            if (source.ObjectTypes?.Any() == true)
            {
                await foreach (var sourceObject in handler.GetObjectsAsync().WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    // A discovered object is added only if it allows backup, has a listed type, is
                    // not named already and matches no exclude filter. For example, with "sales"
                    // listed and "sales" and "hr" discovered, the run backs up "sales" with its
                    // own settings and "hr" with common settings.
                    if (sourceObject.IsBackupAllowed && source.ObjectTypes.Contains(sourceObject.ObjectType) && objects.All(p => p.Object.Name != sourceObject.Name)
                        && !(source.ExcludeFilters ?? []).Any(p => p.IsMatch(sourceObject)))
                    {
                        objects.Add((sourceObject, new ObjectBackupCommonSettings { Name = sourceObject.Name }));
                    }
                }
            }
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            // A handler or listing failure drops the whole source, including its listed objects.
            await WriteSourceErrorAsync(source, e, cancellationToken).ConfigureAwait(false);
            return;
        }

        // With no object to back up, the source fails the run, and the loop below does nothing.
        if (objects.Count == 0)
        {
            HasErrors = true;
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "ObjectsForBackupNotFoundE", cancellationToken).ConfigureAwait(false);
        }
        foreach (var (sourceObject, objectSettings) in objects)
        {
            // Every object's backup gets the full object list, which becomes
            // SourceObjectsForBackup in the backup context.
            await BackupObjectAsync(source, handler, sourceObject, objectSettings, objects.Select(p => p.Object).ToArray(), cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task BackupObjectAsync(IBackupJobSourceSettings source, ISourceObjectsHandler handler, SourceObject sourceObject, IObjectBackupSettings objectSettings,
        SourceObject[] sourceObjects, CancellationToken cancellationToken)
    {
        SourceObjectBackupParams backupParams;
        try
        {
            // Building the backup parameters can fail before anything is traced. HasErrors is
            // therefore the only mark this object leaves on the run's result.
            backupParams = SourceObjectsHandlerFactory.CreateObjectBackupParams(sourceObject, objectSettings, source, _jobSettings, _jobRunParams);
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            HasErrors = true;
            await WriteObjectBackupErrorAsync(sourceObject.Name, JobRunLoggerUtils.ToEnumDisplayNameParameterValue(_jobRunParams.BackupKind), e, cancellationToken).ConfigureAwait(false);
            return;
        }

        // This child scope is disposed when the method returns. The object's temporary files, its
        // archive included, are deleted then, before the next object starts.
        using var temporaryObjects = TemporaryObjects.BeginScope();
        // Traced with the requested backup type. The actual type is only known once the backup
        // runs.
        var backupTrace = await Tracer.TraceBackupOperationStartedAsync(JobRun, source.UniqueId, sourceObject.Name, backupParams.BackupType, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
        Task<IBackupEventHandlerTraceInfo> TraceStartedAsync(IEventHandlerSettings eventHandler, CancellationToken ct) =>
            Tracer.TraceEventHandlerStartedAsync(backupTrace, eventHandler.EventType, eventHandler.EventHandlerType, DateTime.UtcNow, ct);
        Task TraceFinishedAsync(IBackupEventHandlerTraceInfo traceInfo, bool isSuccess, CancellationToken ct) =>
            Tracer.TraceEventHandlerFinishedAsync(traceInfo, DateTime.UtcNow, isSuccess, ct);
        // The scripts start with the requested kind and type and with "-1" for backup success,
        // since no backup has run yet.
        var variables = new Dictionary<string, string>
        {
            [JobEnvironment.Vars.ObjectName_VarName] = sourceObject.Name,
            [JobEnvironment.Vars.BackupKind_VarName] = JobEnvironment.Vars.ToParameterValue(backupParams.BackupType.GetBackupKind()),
            [JobEnvironment.Vars.BackupType_VarName] = JobEnvironment.Vars.ToParameterValue(backupParams.BackupType),
            [JobEnvironment.Vars.BackupSuccess_VarName] = ToVariableValue(null),
        };
        try
        {
            // A failing before-backup handler without continue_on_error skips the backup, and the
            // operation is traced as failed.
            bool isSuccess = await RunEventHandlersAsync(source.BeforeBackupStartedEventHandlers, handler, source.SourceName, variables, TraceStartedAsync, TraceFinishedAsync, cancellationToken).ConfigureAwait(false);
            if (isSuccess)
            {
                // Filled in by NotifyBackupStartedAsync. It stays null if the source handler never
                // calls that callback.
                string? baseName = null;
                var context = new ObjectBackupContext
                {
                    JobId = JobRun.JobId,
                    JobRunId = _jobRunParams.JobRunId,
                    SourceId = source.SourceId,
                    JobRunLogger = JobRunLogger,
                    TemporaryObjectsHandler = temporaryObjects,
                    PathResolver = ServiceProvider.GetRequiredService<ISqlBakApp>().GetPathResolver(),
                    SourceObjectsForBackup = sourceObjects,
                    ScheduledBackupKinds = [_jobRunParams.BackupKind],
                    AllowChangeBackupType = true,
                    JobRunTraceInfo = JobRun,
                    NotifyBackupStartedAsync = async (args, ct) =>
                    {
                        // Traces the backup type the handler actually chose, together with its
                        // specific info.
                        await Tracer.TraceBackupStartedAsync(backupTrace, args.BackupType, args.BackupSpecificInfo!, DateTime.UtcNow, ct).ConfigureAwait(false);
                        // Builds the base name from the object, source, type and backup time, and
                        // keeps it for naming the archive.
                        return baseName = ObjectBackupFileInfo.BuildObjectBackupName(args.ObjectName, args.SourceId, args.BackupType, args.BackupAt);
                    },
                    NotifyBackupSpecificInfoAsync = (args, ct) => Tracer.TraceBackupSpecificInfoAsync(backupTrace, args.BackupSpecificInfo!, ct),
                };
                var backup = await handler.BackupObjectAsync(backupParams, context, cancellationToken).ConfigureAwait(false);
                string[] files = backup.BackupFiles.ToArray();
                // Both the size and the file count go into the trace, and the size also goes into
                // the log.
                long backupSize = backup.GetBackupSize(Logger);
                await Tracer.TraceBackupFinishedAsync(backupTrace, backupSize, files.Length, DateTime.UtcNow, true, cancellationToken).ConfigureAwait(false);
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "BackupMediaSizeI1", ("file-size", JobRunLoggerUtils.ToFileSizeParameterValue(backupSize)), cancellationToken).ConfigureAwait(false);

                // Updated to the type the backup really had, because the handler may change it.
                // The after-backup handlers then see the actual kind, type and success.
                variables[JobEnvironment.Vars.BackupKind_VarName] = JobEnvironment.Vars.ToParameterValue(backup.BackupType.GetBackupKind());
                variables[JobEnvironment.Vars.BackupType_VarName] = JobEnvironment.Vars.ToParameterValue(backup.BackupType);
                variables[JobEnvironment.Vars.BackupSuccess_VarName] = ToVariableValue(backupTrace.IsBackupSuccess);
                isSuccess = await RunEventHandlersAsync(source.AfterBackupFinishedEventHandlers, handler, source.SourceName, variables, TraceStartedAsync, TraceFinishedAsync, cancellationToken).ConfigureAwait(false);
                if (isSuccess)
                {
                    // With no files of its own there is nothing to compress or upload. Only the
                    // earlier uploads are traced again.
                    if (files.Length == 0)
                    {
                        // A backup that an earlier object of the run made for this one too (the server's MySQL binary logs) has no files
                        // of its own: it was uploaded once, and those uploads count for this object as well.
                        await TraceSharedUploadsAsync(backupTrace, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        // Compression runs when the job enables it or when the backup itself
                        // requires it.
                        if (_jobSettings.CompressionSettings.IsEnabled || backup.AlwaysCompress())
                        {
                            // The archive takes the base name, or the first file's name without
                            // extension when no base name was given.
                            files = await CompressAsync(backupTrace, files, baseName ?? Path.GetFileNameWithoutExtension(files[0]), temporaryObjects, cancellationToken).ConfigureAwait(false);
                        }
                        // The actual backup type is passed on, so the backup kind picks the
                        // storages. The object name picks what is cleaned up.
                        await UploadAsync(source, backupTrace, backup.BackupType, backup.SourceObject.Name, files, cancellationToken).ConfigureAwait(false);
                    }
                    // The upload success variable exists only on this path. The after-uploads
                    // handlers are its only readers.
                    variables[JobEnvironment.Vars.UploadSuccess_VarName] = ToVariableValue(backupTrace.IsUploadsSuccess());
                    isSuccess = await RunEventHandlersAsync(source.AfterUploadsFinishedEventHandlers, handler, source.SourceName, variables, TraceStartedAsync, TraceFinishedAsync, cancellationToken).ConfigureAwait(false);
                }
            }
            // Null when every handler chain passed, otherwise false. For example, a failing
            // after-backup handler skips compression and upload and finishes the operation as
            // false.
            await Tracer.TraceBackupOperationFinishedAsync(backupTrace, DateTime.UtcNow, isSuccess ? null : false, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            // An exception from the backup, compression or a handler is logged with the requested
            // type, and the operation is finished as failed.
            await WriteObjectBackupErrorAsync(sourceObject.Name, JobRunLoggerUtils.ToEnumDisplayNameParameterValue(backupParams.BackupType), e, cancellationToken).ConfigureAwait(false);
            await Tracer.TraceBackupOperationFinishedAsync(backupTrace, DateTime.UtcNow, false, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task TraceSharedUploadsAsync(IBackupTraceInfo backupTrace, CancellationToken cancellationToken)
    {
        // Finds the first backup of this run with the same source and type that has uploads. The
        // current backup has no uploads yet, so it cannot match itself.
        var sharedBackup = JobRun.Backups.FirstOrDefault(p => p.SourceId == backupTrace.SourceId && p.BackupType == backupTrace.BackupType && p.Uploads.Any());
        // Copies each storage, file and result of that earlier upload under the current backup
        // without uploading again. When nothing matches, no upload is traced.
        foreach (var upload in sharedBackup?.Uploads ?? [])
        {
            var uploadTrace = await Tracer.TraceUploadStartedAsync(backupTrace, upload.StorageId, upload.LocationInfo, upload.Path, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
            foreach (var file in upload.Files)
            {
                var fileTrace = await Tracer.TraceUploadFileStartedAsync(uploadTrace, file.RelativePath, file.Size, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
                // A file whose success is unknown is copied as failed.
                await Tracer.TraceUploadFileFinishedAsync(fileTrace, file.NativeId, DateTime.UtcNow, file.IsSuccess == true, cancellationToken).ConfigureAwait(false);
            }
            await Tracer.TraceUploadFinishedAsync(uploadTrace, DateTime.UtcNow, upload.IsSuccess, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task WriteObjectBackupErrorAsync(string objectName, string backupType, Exception exception, CancellationToken cancellationToken)
    {
        Logger.LogError(exception, "Backup of \"{objectName}\" failed.", objectName);
        // The object kind is logged as Database for every object.
        await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "ObjectBackupE4", ("obj-name", objectName), ("bak-type", backupType),
            ("obj-kind", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(SourceObjectKindEnum.Database)), ("error", exception.Message), cancellationToken).ConfigureAwait(false);
    }

    private async Task<string[]> CompressAsync(IBackupTraceInfo backupTrace, string[] files, string baseName, ITemporaryObjectsHandler temporaryObjects, CancellationToken cancellationToken)
    {
        var compressionSettings = _jobSettings.CompressionSettings;
        var archiveHandlerFactory = ServiceProvider.GetRequiredService<IArchiveHandlerFactory>();
        // The archive is written next to the backup files, in the folder of the first file.
        var folder = Path.GetDirectoryName(files[0])!;
        var compressionParams = archiveHandlerFactory.CreateCompressionParams(compressionSettings, folder);
        var archiveHandler = archiveHandlerFactory.CreateArchiveHandler(compressionSettings.ArchiveEngine);

        await Tracer.TraceBackupCompressionStartedAsync(backupTrace, compressionSettings.ArchiveEngine, compressionParams.GetArchiveFormat(), compressionSettings.Password, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
        var archiveFilePath = Path.Combine(folder, baseName + archiveHandler.GetArchiveFileExtension(compressionParams));
        // The archive path is registered before the archive is made, so a partly written file is
        // deleted too.
        temporaryObjects.RegisterFile(archiveFilePath);
        var archiveFiles = await archiveHandler.CreateFlatArchiveAsync(archiveFilePath, files, compressionParams, cancellationToken).ConfigureAwait(false);
        // Every file the archive handler returns is registered, since it may return several.
        temporaryObjects.RegisterFiles(archiveFiles);
        // The compressed size is the sum of the archive files' sizes on disk.
        long archiveSize = archiveFiles.Sum(p => new FileInfo(p).Length);
        await Tracer.TraceBackupCompressionFinishedAsync(backupTrace, archiveSize, archiveFiles.Length, DateTime.UtcNow, true, cancellationToken).ConfigureAwait(false);
        await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "BackupMediaCompressedSizeI1", ("file-size", JobRunLoggerUtils.ToFileSizeParameterValue(archiveSize)), cancellationToken).ConfigureAwait(false);
        // The archive files take the place of the backup files for the upload.
        return archiveFiles;
    }

    private async Task UploadAsync(IBackupJobSourceSettings source, IBackupTraceInfo backupTrace, BackupTypeEnum backupType, string objectName, string[] files, CancellationToken cancellationToken)
    {
        var backupKind = backupType.GetBackupKind();
        // A storage takes a backup only if its backup kinds include this one. With none, the
        // backup is logged as not uploaded and nothing is cleaned up.
        var storages = _storages.Where(p => p.Settings.BackupKinds.Contains(backupKind)).ToArray();
        if (storages.Length == 0)
        {
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "StoragesForBackupKindNotSpecifiedUploadE2",
                ("bak-kind", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(backupKind)), ("job-name", JobName), cancellationToken).ConfigureAwait(false);
            return;
        }

        var regularStorages = storages.Where(p => !p.Settings.IsEmergency).ToArray();
        var uploadedTo = new List<(IBackupJobStorageSettings Settings, IStorageObjectsHandler Handler)>();
        foreach (var storage in regularStorages)
        {
            // Every regular storage is tried, even after another one has failed.
            if (await UploadToStorageAsync(backupTrace, storage.Settings, storage.Handler, files, cancellationToken).ConfigureAwait(false))
            {
                uploadedTo.Add(storage);
            }
        }
        // Emergency storages are used when any regular upload failed or when only emergency
        // storages take this kind. For example, with two regular storages and one successful
        // upload they are used; with both successful they are not.
        if (uploadedTo.Count < regularStorages.Length || regularStorages.Length == 0)
        {
            // Every emergency storage gets the files, each announced by a warning with the total
            // file size.
            foreach (var storage in storages.Where(p => p.Settings.IsEmergency))
            {
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Warning, "BackupMediaUploadToEmergencyI1", ("storage-name", storage.Settings.StorageName),
                    ("file-size", JobRunLoggerUtils.ToFileSizeParameterValue(files.Sum(p => new FileInfo(p).Length))), cancellationToken).ConfigureAwait(false);
                if (await UploadToStorageAsync(backupTrace, storage.Settings, storage.Handler, files, cancellationToken).ConfigureAwait(false))
                {
                    uploadedTo.Add(storage);
                }
            }
        }

        // Only storages that took this upload and have keep settings are cleaned. A storage that
        // failed keeps its older backups.
        foreach (var storage in uploadedTo.Where(p => p.Settings.KeepSettings?.Count > 0))
        {
            await CleanupAsync(source, storage.Settings, storage.Handler, objectName, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task<bool> UploadToStorageAsync(IBackupTraceInfo backupTrace, IBackupJobStorageSettings storage, IStorageObjectsHandler handler, string[] files, CancellationToken cancellationToken)
    {
        // Stays null until the location is known and the upload is traced. The catch uses this to
        // tell the two failure cases apart.
        IUploadTraceInfo? uploadTrace = null;
        try
        {
            var locationInfo = await handler.GetLocationInfoAsync(cancellationToken).ConfigureAwait(false);
            // Each file goes to the storage's root directory.
            uploadTrace = await Tracer.TraceUploadStartedAsync(backupTrace, storage.UniqueId, locationInfo, handler.GetObjectDisplayPath(StorageObjectId.RootDirectory), DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
            foreach (var file in files)
            {
                // The file name is escaped for the storage before it is logged, traced and
                // uploaded.
                var fileName = handler.EscapeObjectName(Path.GetFileName(file));
                // Opened for reading and disposed at the end of each iteration, before the next
                // file is opened.
                await using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                var fileSize = JobRunLoggerUtils.ToFileSizeParameterValue(stream.Length);
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "BackupMediaUploadI3", ("storage-name", storage.StorageName), ("file-name", fileName), ("file-size", fileSize), cancellationToken).ConfigureAwait(false);
                var fileTrace = await Tracer.TraceUploadFileStartedAsync(uploadTrace, fileName, stream.Length, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
                var storageFile = await handler.UploadFileAsync(stream, StorageObjectId.RootDirectory, fileName, null, cancellationToken).ConfigureAwait(false);
                // The file is traced with the storage's native id, or with its relative path when
                // there is none.
                await Tracer.TraceUploadFileFinishedAsync(fileTrace, storageFile.ObjectId.NativeId ?? storageFile.ObjectId.RelativePath, DateTime.UtcNow, true, cancellationToken).ConfigureAwait(false);
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "BackupMediaUploadI4", ("storage-name", storage.StorageName), ("file-name", fileName), ("file-size", fileSize), cancellationToken).ConfigureAwait(false);
            }
            // Passes null rather than true as the upload's result.
            await Tracer.TraceUploadFinishedAsync(uploadTrace, DateTime.UtcNow, null, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            Logger.LogError(e, "Upload to storage \"{storageName}\" failed.", storage.StorageName);
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "BackupMediaUploadE4", ("storage-name", storage.StorageName), ("error", e.Message),
                ("description", e.InnerException?.Message ?? string.Empty), cancellationToken).ConfigureAwait(false);
            // A failure before the upload is traced leaves nothing in the trace, so HasErrors
            // fails the run. Otherwise the upload trace is finished as failed.
            if (uploadTrace == null)
            {
                HasErrors = true;
            }
            else
            {
                await Tracer.TraceUploadFinishedAsync(uploadTrace, DateTime.UtcNow, false, cancellationToken).ConfigureAwait(false);
            }
            // False lets UploadAsync turn to the emergency storages.
            return false;
        }
    }

    private async Task CleanupAsync(IBackupJobSourceSettings source, IBackupJobStorageSettings storage, IStorageObjectsHandler handler, string objectName, CancellationToken cancellationToken)
    {
        try
        {
            // A missing duration becomes TimeSpan.MaxValue, so age sets no limit and only the
            // amount does.
            var keepSettings = storage.KeepSettings!.ToDictionary(p => p.Key, p => new KeepSettings(p.Value.Duration ?? TimeSpan.MaxValue, p.Value.Amount));
            // The cleanup handler is chosen by source type. It receives the storage handler,
            // storage name, object name, source id and the job-run log.
            await CleanupHandlerFactory.CreateCleanupHandler(source.SourceType, ServiceProvider)
                .CleanupAsync(new CleanupContext(handler, storage.StorageName, objectName, source.SourceId, JobRunLogger), new CleanupParams(keepSettings, storage.BackupKinds), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            // A failed cleanup fails the run, but the other storages are still cleaned.
            HasErrors = true;
            Logger.LogError(e, "Cleanup of storage \"{storageName}\" failed.", storage.StorageName);
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "CleanupFileDeleteE2", ("storage-name", storage.StorageName), ("obj-name", objectName), ("error", e.Message), cancellationToken).ConfigureAwait(false);
        }
    }
}
