using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Source.MsSql;

namespace Tortevik.SqlBak3.App.Source.MsSql;

public class MsSqlDatabaseBackupParams(SourceObject sourceObject, BackupTypeEnum backupType) : SourceObjectBackupParams(sourceObject, backupType)
{
    /// <summary>
    /// ServerDefault adds no option, so the server's own compression setting applies.
    /// </summary>
    public MsSqlServerSideCompressionEnum ServerSideCompression { get; init; }

    /// <summary>
    /// The backup is striped over this many files, which the server writes in parallel.
    /// </summary>
    public int BackupThreadsCount { get; init; } = 1;

    public bool EnableChecksum { get; init; }

    /// <summary>
    /// After the backup, RESTORE VERIFYONLY is run on the written files, with CHECKSUM when
    /// EnableChecksum is set.
    /// </summary>
    public bool VerifyAfterBackup { get; init; }

    /// <summary>
    /// The backup set's name; a differential or log backup continues only a chain whose last backup carries the same name.
    /// </summary>
    public string? BackupName { get; set; }
}
