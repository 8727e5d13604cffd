/*
 * Builds the storage objects handler that matches a job's storage settings. The switch maps the
 * backup and restore settings types of the folder, FTP, SFTP and Backblaze B2 storages to that
 * storage's handler, wrapping the settings in the storage's handler-settings type. Backup and
 * restore settings of the same storage give the same handler type. FTP and SFTP settings also
 * receive a proxy from the service provider; GetService gives null when none is registered. Any
 * other settings type throws.
 */
using Microsoft.Extensions.DependencyInjection;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Common.Storage;
using Tortevik.SqlBak3.App.Job.Storage.Settings.BackblazeB2;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Folder;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Ftp;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Sftp;
using Tortevik.SqlBak3.App.Storage.BackblazeB2;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.App.Storage.FTP;
using Tortevik.SqlBak3.App.Storage.Folder;
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.Job.Storage.Factory;

/// <summary>
/// Turns a job's storage settings into a handler through the storage's <c>*ObjectsHandlerSettings</c> adapter (012);
/// FTP and SFTP handlers get the app's proxy settings.
/// </summary>
public class StorageObjectsHandlerFactory(IServiceProvider serviceProvider) : IStorageObjectsHandlerFactory
{
    /// <summary>
    /// Example: RestoreJobSftpSettings becomes an SftpObjectsHandler whose settings carry the
    /// registered ISftpProxySettings, or null when none is registered.
    /// </summary>
    public IStorageObjectsHandler CreateHandler(IJobStorageSettings storageSettings) => storageSettings switch
    {
        BackupJobFolderSettings settings => Create<FolderObjectsHandler>(new FolderObjectsHandlerSettings(settings)),
        RestoreJobFolderSettings settings => Create<FolderObjectsHandler>(new FolderObjectsHandlerSettings(settings)),
        BackupJobFtpSettings settings => Create<FtpObjectsHandler>(new FtpObjectsHandlerSettings(settings) { ProxySettings = serviceProvider.GetService<IFtpProxySettings>() }),
        RestoreJobFtpSettings settings => Create<FtpObjectsHandler>(new FtpObjectsHandlerSettings(settings) { ProxySettings = serviceProvider.GetService<IFtpProxySettings>() }),
        BackupJobSftpSettings settings => Create<SftpObjectsHandler>(new SftpObjectsHandlerSettings(settings) { ProxySettings = serviceProvider.GetService<ISftpProxySettings>() }),
        RestoreJobSftpSettings settings => Create<SftpObjectsHandler>(new SftpObjectsHandlerSettings(settings) { ProxySettings = serviceProvider.GetService<ISftpProxySettings>() }),
        BackupJobBackblazeB2Settings settings => Create<BackblazeB2ObjectsHandler>(new BackblazeB2ObjectsHandlerSettings(settings)),
        RestoreJobBackblazeB2Settings settings => Create<BackblazeB2ObjectsHandler>(new BackblazeB2ObjectsHandlerSettings(settings)),
        _ => throw new DevException($"Can't create a storage objects handler for an instance of {storageSettings.GetType()}."),
    };

    /// <summary>
    /// ActivatorUtilities fills constructor parameters from the given objects, matched by type, and
    /// resolves the remaining ones from the service provider. Each handler therefore gets its
    /// settings object plus any registered services its constructor asks for.
    /// </summary>
    private T Create<T>(params object[] parameters) => ActivatorUtilities.CreateInstance<T>(serviceProvider, parameters);
}
