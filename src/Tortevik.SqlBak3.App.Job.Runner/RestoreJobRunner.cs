using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Archive.Common;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.EventHandler;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Job.Restore.BackupChain;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.BackupChain;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Resources.Job;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.TemporaryObjects;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Job.Runner;

/// <summary>
/// Runs a restore job: for each object of each source the backup chain is built from the storages' files, each backup of it
/// is downloaded into the restore folder and unpacked when it is an archive, and the source restores the target from them.
/// </summary>
public class RestoreJobRunner(IServiceProvider serviceProvider) : AbstractJobRunner<IRestoreJobRunTracer, IRestoreJobRunTraceInfo>(serviceProvider)
{
    /// <summary>
    /// Assigned at the start of DoRunAsync and null before that.
    /// </summary>
    private IRestoreJobSettings _jobSettings = null!;
    private IRestoreJobRunParams _jobRunParams = null!;
    /// <summary>
    /// Filled once per run and shared by every source. Each entry owns a storage handler that the
    /// run disposes.
    /// </summary>
    private readonly List<StorageInfo> _storages = [];

    protected override async Task DoRunAsync(IJobSettings jobSettings, IJobRunParams jobRunParams, CancellationToken cancellationToken)
    {
        _jobSettings = (IRestoreJobSettings)jobSettings;
        _jobRunParams = (IRestoreJobRunParams)jobRunParams;
        try
        {
            var storageHandlerFactory = ServiceProvider.GetRequiredService<IStorageObjectsHandlerFactory>();
            foreach (var storage in _jobSettings.Storages)
            {
                _storages.Add(new StorageInfo
                {
                    Id = storage.UniqueId, StorageName = storage.StorageName, StorageType = storage.StorageType, Handler = storageHandlerFactory.CreateHandler(storage),
                    DirectoryId = StorageObjectId.RootDirectory, BackupKinds = storage.BackupKinds,
                });
            }
            // Sources run one after another. A failing source or object is logged and the loop
            // moves on, and only cancellation stops it.
            foreach (var source in _jobSettings.Sources)
            {
                await RestoreSourceAsync(source, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            // Runs even when creating a handler or restoring throws, so every handler already
            // added is disposed.
            _storages.ForEach(p => p.Handler.Dispose());
        }
    }

    private async Task RestoreSourceAsync(IRestoreJobSourceSettings source, CancellationToken cancellationToken)
    {
        ISourceObjectsHandler handler;
        string restoreFolder;
        // A source whose handler or restore folder cannot be set up is reported and skipped.
        // Cancellation still propagates.
        try
        {
            handler = SourceObjectsHandlerFactory.CreateHandler(source, _jobSettings);
            // CreateDirectory leaves an existing folder as it is. FullName gives the absolute path
            // that downloads and extraction use.
            restoreFolder = Directory.CreateDirectory(SourceObjectsHandlerFactory.GetRestoreFolder(source)).FullName;
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            await WriteSourceErrorAsync(source, e, cancellationToken).ConfigureAwait(false);
            return;
        }

        foreach (var objectSettings in source.GetObjects())
        {
            await RestoreObjectAsync(source, handler, restoreFolder, objectSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task RestoreObjectAsync(IRestoreJobSourceSettings source, ISourceObjectsHandler handler, string restoreFolder, IObjectRestoreSettings objectSettings, CancellationToken cancellationToken)
    {
        // This call is outside the try, so a failure here propagates out of the method instead of
        // being logged for the object.
        var restoreTrace = await Tracer.TraceRestoreOperationStartedAsync(JobRun, source.UniqueId, SourceObjectKindEnum.Database, objectSettings.SourceName, objectSettings.TargetName,
            _jobRunParams.VerifyOnly ?? false, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);

        Task<IRestoreEventHandlerTraceInfo> TraceStartedAsync(IEventHandlerSettings eventHandler, CancellationToken ct) =>
            Tracer.TraceEventHandlerStartedAsync(restoreTrace, eventHandler.EventType, eventHandler.EventHandlerType, DateTime.UtcNow, ct);
        Task TraceFinishedAsync(IRestoreEventHandlerTraceInfo traceInfo, bool isSuccess, CancellationToken ct) =>
            Tracer.TraceEventHandlerFinishedAsync(traceInfo, DateTime.UtcNow, isSuccess, ct);
        // RestoreSuccess starts as the value for null, so before-restore handlers see no result
        // yet.
        var variables = new Dictionary<string, string>
        {
            [JobEnvironment.Vars.SourceObjectName_VarName] = objectSettings.SourceName,
            [JobEnvironment.Vars.TargetObjectName_VarName] = objectSettings.TargetName,
            [JobEnvironment.Vars.RestoreSuccess_VarName] = ToVariableValue(null),
        };
        try
        {
            // When a before-restore handler fails, no chain is built and the operation finishes as
            // failed.
            bool isSuccess = await RunEventHandlersAsync(source.BeforeRestoreStartedEventHandlers, handler, source.SourceName, variables, TraceStartedAsync, TraceFinishedAsync, cancellationToken).ConfigureAwait(false);
            if (isSuccess)
            {
                await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "BackupChainBuildI1", ("obj-name", objectSettings.SourceName), cancellationToken).ConfigureAwait(false);
                var builderContext = BackupChainBuilderContextFactory.CreateContext(ServiceProvider, source.SourceType, source.BackupsSourceId, objectSettings.SourceName, _storages, JobRunLogger);
                var chain = await BackupChainBuilderFactory.CreateBackupChainBuilder(ServiceProvider, source.SourceType)
                    .GetBackupChainAsync(builderContext, null).ToArrayAsync(cancellationToken).ConfigureAwait(false);
                // An empty chain means no storage holds a backup for this object. It is logged as
                // an error listing every storage name.
                if (chain.Length == 0)
                {
                    await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "ObjectsForRestoreNotFoundE2", ("obj-name", objectSettings.SourceName), ("source-id", source.BackupsSourceId),
                        ("source-name", source.SourceName), ("storage-name", string.Join(", ", _storages.Select(p => p.StorageName))), cancellationToken).ConfigureAwait(false);
                    isSuccess = false;
                }
                else
                {
                    // Keeps the chain's order, and the source receives the backups in that order.
                    var backups = new List<SourceObjectBackup<IDownloadTraceInfo>>();
                    foreach (var backupItem in chain)
                    {
                        // Downloads run one backup at a time. A failure in any of them ends the
                        // whole object through the catch below.
                        var backupInfo = await DownloadAsync(restoreTrace, backupItem, objectSettings.SourceName, restoreFolder, cancellationToken).ConfigureAwait(false);
                        backups.Add(new SourceObjectBackup<IDownloadTraceInfo>(new CommonSourceObject(objectSettings.SourceName), backupInfo.BackupType, backupInfo.BackupAt,
                            backupInfo.BackupFiles, backupInfo.DownloadTraceInfo));
                    }

                    var restoreParams = SourceObjectsHandlerFactory.CreateObjectRestoreParams(objectSettings, backups, source, _jobSettings, _jobRunParams);
                    var context = new ObjectRestoreContext
                    {
                        JobId = JobRun.JobId,
                        JobRunId = _jobRunParams.JobRunId,
                        SourceId = source.SourceId,
                        JobRunLogger = JobRunLogger,
                        TemporaryObjectsHandler = TemporaryObjects,
                        PathResolver = ServiceProvider.GetRequiredService<ISqlBakApp>().GetPathResolver(),
                        JobRunTracer = Tracer,
                    };
                    // The source traces a restore point for each backup it restores.
                    await handler.RestoreObjectAsync(restoreParams, context, cancellationToken).ConfigureAwait(false);
                    await Tracer.TraceRestoreFinishedAsync(restoreTrace, null, cancellationToken).ConfigureAwait(false);
                    // After-restore handlers see the restore result and run even when the restore
                    // did not succeed.
                    variables[JobEnvironment.Vars.RestoreSuccess_VarName] = ToVariableValue(restoreTrace.IsRestoreSuccess);
                    // Success needs both the handlers and the restore. IsRestoreSuccess of null
                    // counts as failure.
                    isSuccess = await RunEventHandlersAsync(source.AfterRestoreFinishedEventHandlers, handler, source.SourceName, variables, TraceStartedAsync, TraceFinishedAsync, cancellationToken).ConfigureAwait(false)
                        && restoreTrace.IsRestoreSuccess == true;
                }
            }
            // null marks success and false marks failure.
            await Tracer.TraceRestoreOperationFinishedAsync(restoreTrace, DateTime.UtcNow, isSuccess ? null : false, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (!e.IsCancellationException(cancellationToken))
        {
            // Reported under the target name, with the inner exception's message, if any, as the
            // description.
            Logger.LogError(e, "Restore of \"{objectName}\" failed.", objectSettings.TargetName);
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Error, "ObjectRestoreFailedE3", ("obj-name", objectSettings.TargetName), ("error", e.Message),
                ("description", e.InnerException?.Message ?? string.Empty), cancellationToken).ConfigureAwait(false);
            await Tracer.TraceRestoreOperationFinishedAsync(restoreTrace, DateTime.UtcNow, false, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Downloads the files of a backup from the first storage that holds it into the restore folder, and unpacks them when they are an archive.
    /// </summary>
    private async Task<BackupInfo> DownloadAsync(IRestoreTraceInfo restoreTrace, BackupItem backupItem, string objectName, string restoreFolder, CancellationToken cancellationToken)
    {
        // Only the first location is used, and other storages holding the same backup are not
        // tried. First throws when there are no locations, and Single throws unless exactly one
        // storage has the id.
        var location = backupItem.BackupLocations.First();
        var storage = _storages.Single(p => p.Id == location.StorageId);
        var files = location.Files.ToArray();
        var locationInfo = await storage.Handler.GetLocationInfoAsync(cancellationToken).ConfigureAwait(false);
        var downloadTrace = await Tracer.TraceDownloadStartedAsync(restoreTrace, backupItem.BackupType, backupItem.BackupAt.UtcDateTime, storage.Id, locationInfo,
            storage.Handler.GetObjectDisplayPath(storage.DirectoryId), files.Sum(p => p.StorageFile.Length), files.Length, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
        var backupInfo = new BackupInfo { BackupType = backupItem.BackupType, BackupAt = backupItem.BackupAt, DownloadTraceInfo = downloadTrace };

        foreach (var file in files)
        {
            var storageFile = file.StorageFile;
            // Files are named by their storage name directly in the restore folder.
            // FileMode.Create overwrites a file of the same name, including one from an earlier
            // backup of the chain.
            var filePath = Path.Combine(restoreFolder, storageFile.Name);
            // Registered before the download starts, so a partly written file is still tracked as
            // temporary.
            TemporaryObjects.RegisterFile(filePath);
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "FileDownloadI4", ("obj-name", objectName), ("file-name", storageFile.Name), ("storage-name", storage.StorageName),
                ("path", filePath), cancellationToken).ConfigureAwait(false);
            var fileTrace = await Tracer.TraceDownloadFileStartedAsync(downloadTrace, storageFile.Name, storageFile.ObjectId.NativeId ?? storageFile.ObjectId.RelativePath, storageFile.Length,
                DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
            // The stream is closed before the finish is traced and before extraction reads the
            // file.
            await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                await storage.Handler.DownloadFileAsync(stream, storageFile.ObjectId, null, cancellationToken).ConfigureAwait(false);
            }
            await Tracer.TraceDownloadFileFinishedAsync(fileTrace, DateTime.UtcNow, true, cancellationToken).ConfigureAwait(false);
            backupInfo.BackupFiles.Add(filePath);
        }
        await Tracer.TraceDownloadFinishedAsync(downloadTrace, DateTime.UtcNow, null, cancellationToken).ConfigureAwait(false);

        // Only files with at least one possible archive engine count as archive volumes. Without
        // any, the downloaded files are passed on as they are.
        var archiveFiles = files.Where(p => p.BackupFileInfo.PossibleArchiveEngines.Length > 0).ToArray();
        if (archiveFiles.Length > 0)
        {
            var mainFiles = archiveFiles.Where(p => p.BackupFileInfo.IsMainVolume).ToArray();
            // Exactly one main volume is required. Zero and several fail with different messages
            // that name the storage.
            if (mainFiles.Length != 1)
            {
                throw new InvalidOperationException(string.Format(mainFiles.Length == 0 ? JobRunLogStrings.ArchiveMainFileNotFoundE3 : JobRunLogStrings.ArchiveMainFilesTooManyE3, storage.StorageName));
            }
            var mainFile = mainFiles[0].BackupFileInfo;
            var decompressionSettings = _jobSettings.DecompressionSettings;
            // The preferred engine is used only when the main volume lists it, otherwise the first
            // engine it lists.
            var archiveEngine = mainFile.PossibleArchiveEngines.Contains(decompressionSettings.PreferredArchiveEngine) ? decompressionSettings.PreferredArchiveEngine : mainFile.PossibleArchiveEngines[0];

            await Tracer.TraceDecompressionStartedAsync(downloadTrace, archiveEngine, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
            await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ExtractFromArchiveI2", ("obj-name", objectName), ("file-name", "*"), ("archive", mainFile.FileName), cancellationToken).ConfigureAwait(false);
            // Extraction overwrites existing files in the restore folder and restores neither
            // attributes nor times.
            var extractionParams = new ExtractionParams
            {
                Password = decompressionSettings.Password, WorkingFolder = restoreFolder,
                ExtractExistingFileAction = ExtractExistingFileActionEnum.OverrideAction, RestoreAttributes = false, RestoreTimes = false,
            };
            var extractedFiles = await ServiceProvider.GetRequiredService<IArchiveHandlerFactory>().CreateArchiveHandler(archiveEngine)
                .ExtractAllFilesAsync(Path.Combine(restoreFolder, mainFile.FileName), extractionParams, restoreFolder, cancellationToken).ConfigureAwait(false);
            // Extracted files are temporary as well. The archive volumes stay registered from the
            // download.
            TemporaryObjects.RegisterFiles(extractedFiles);
            await Tracer.TraceDecompressionFinishedAsync(downloadTrace, extractedFiles.Sum(p => new FileInfo(p).Length), extractedFiles.Length, DateTime.UtcNow, true, cancellationToken).ConfigureAwait(false);
            // The source receives the extracted files in place of the archive volumes.
            backupInfo.BackupFiles.Clear();
            backupInfo.BackupFiles.AddRange(extractedFiles);
        }
        return backupInfo;
    }
}
