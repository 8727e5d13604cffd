using Tortevik.SqlBak3.App.Archive.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.Common.Archive;

namespace Tortevik.SqlBak3.App.Job.Common.Factory;

/// <summary>
/// Makes the archive handler of an archive engine, and the compression parameters of a job's compression settings.
/// </summary>
public interface IArchiveHandlerFactory
{
    IArchiveHandler CreateArchiveHandler(ArchiveEngineEnum archiveEngine);

    CompressionParams CreateCompressionParams(IBackupJobCompressionSettings compressionSettings, string workingFolder);
}
