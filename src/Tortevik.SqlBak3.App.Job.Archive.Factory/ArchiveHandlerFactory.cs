/*
 * Maps a backup job's archive settings to their implementations. The DotNetZip engine gets a
 * DotNetZipArchiveHandler built through the service provider. DotNetZip compression settings
 * become DotNetZipCompressionParams that carry the job's working folder. Any other engine or
 * settings type throws a DevException, so a new engine needs an arm in both switches.
 */
using Microsoft.Extensions.DependencyInjection;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Archive.Common;
using Tortevik.SqlBak3.App.Archive.DotNetZip;
using Tortevik.SqlBak3.App.Job.Archive.Settings.DotNetZip;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.Common.Archive;

namespace Tortevik.SqlBak3.App.Job.Archive.Factory;

public class ArchiveHandlerFactory(IServiceProvider serviceProvider) : IArchiveHandlerFactory
{
    /// <summary>
    /// ActivatorUtilities fills the handler's constructor parameters from the service provider, so
    /// the handler type itself need not be registered there.
    /// </summary>
    public IArchiveHandler CreateArchiveHandler(ArchiveEngineEnum archiveEngine) => archiveEngine switch
    {
        ArchiveEngineEnum.DotNetZip => ActivatorUtilities.CreateInstance<DotNetZipArchiveHandler>(serviceProvider),
        _ => throw new DevException($"Unsupported archive engine \"{archiveEngine}\"."),
    };

    public CompressionParams CreateCompressionParams(IBackupJobCompressionSettings compressionSettings, string workingFolder) => compressionSettings switch
    {
        BackupJobDotNetZipCompressionSettings settings => new DotNetZipCompressionParams
        {
            WorkingFolder = workingFolder,
            Password = settings.Password,
            CompressionLevel = settings.CompressionLevel,
            MaxVolumeSize = settings.MaxVolumeSize,
            EncryptionAlgorithm = settings.EncryptionAlgorithm,
            CompressionMethod = settings.CompressionMethod,
        },
        _ => throw new DevException($"Unsupported compression settings \"{compressionSettings.GetType()}\"."),
    };
}
