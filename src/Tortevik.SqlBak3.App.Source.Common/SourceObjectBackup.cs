using Tortevik.SqlBak3.Common.Backup;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// Represents information about a backup of a database object, including the backup type, timestamp, and associated files.
/// </summary>
public class SourceObjectBackup
{
    /// <summary>
    /// All values are fixed at construction, since none of the properties has a setter.
    /// </summary>
    public SourceObjectBackup(SourceObject sourceObject, BackupTypeEnum backupType, DateTimeOffset backupAt, IEnumerable<string> backupFiles)
    {
        SourceObject = sourceObject;
        this.BackupType = backupType;
        this.BackupAt = backupAt;
        this.BackupFiles = backupFiles.ToArrayIfNotArray();
    }

    /// <summary>
    /// For a backup made of one file: the path is passed on as a one-item sequence, so both
    /// constructors share the same initialisation.
    /// </summary>
    public SourceObjectBackup(SourceObject sourceObject, BackupTypeEnum backupType, DateTimeOffset backupAt, string backupFile)
        : this(sourceObject, backupType, backupAt, EnumerableExtension.Enumerate(backupFile))
    {
    }

    /// <summary>
    /// Gets the <see cref="SourceObject"/> associated with the backup.
    /// </summary>
    public SourceObject SourceObject { get; }

    /// <summary>
    /// Gets the type of the backup.
    /// </summary>
    public BackupTypeEnum BackupType { get; }

    /// <summary>
    /// Gets the date and time when the backup was created.
    /// </summary>
    public DateTimeOffset BackupAt { get; }

    /// <summary>
    /// Gets the file paths associated with the backup.
    /// </summary>
    public IEnumerable<string> BackupFiles { get; }
}
