/*
 * Describes SQL Server databases as source objects and carries the data attached to their backup
 * and restore. MsSqlDatabase holds a database's file list and decides whether it is shown and may
 * be backed up. MsSqlDatabaseBackupDescription turns between JSON text, with snake_case property
 * names, and job, run and last-restore details. MsSqlDatabaseRestoreParams takes its own copies of
 * the file descriptions handed to it.
 */
using System.Diagnostics.CodeAnalysis;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.Utils;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.TemporaryObjects;

namespace Tortevik.SqlBak3.App.Source.MsSql;

internal class MsSqlDatabase : SourceObject
{
    public MsSqlDatabase(string name, IEnumerable<MsSqlDatabaseFile> dbFiles) : base(name, MsSqlHelper.GetObjectTypeByName(name))
    {
        DbFiles = dbFiles.ToArrayIfNotArray();
    }

    public DateTime CreatedAt { get; init; }
    public string? StateDescription { get; init; }
    public string? SourceDatabaseName { get; init; }
    internal MsSqlDatabaseFile[] DbFiles { get; }

    public override bool IsVisible => ObjectType != SourceObjectTypeEnum.MSSQL_Temporary;
    /// <summary>
    /// Backup needs a visible database with no SourceDatabaseName; any non-empty source name blocks
    /// it.
    /// </summary>
    public override bool IsBackupAllowed => IsVisible && string.IsNullOrEmpty(SourceDatabaseName);

    /// <summary>
    /// Throws rather than returning false, so callers that need file paths stop early when the file
    /// list is empty.
    /// </summary>
    public void EnsureHasDbFilesInfo()
    {
        if (DbFiles.IsNullOrEmpty())
        {
            throw new SourceUnexpectedException(string.Format(MsSqlStrings.ERROR_FailedToGetDbFiles1, Name));
        }
    }

    public override string ToString() => $"{base.ToString()}; {nameof(CreatedAt)}: \"{CreatedAt}\"";
}

internal class MsSqlDatabaseBackupDescription
{
    [System.Text.Json.Serialization.JsonPropertyName("job_id")]
    public string? JobId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("run_id")]
    public string? RunId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("last_restore_id")]
    public int? LastRestoreId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("last_restore_at")]
    public DateTime? LastRestoreAt { get; set; }

    /// <summary>
    /// Returns false for null, empty or whitespace input without calling the serializer, and for
    /// any exception thrown while deserializing. The JSON text "null" also yields a null result and
    /// so returns false.
    /// </summary>
    public static bool TryParse(string s, [NotNullWhen(true)] out MsSqlDatabaseBackupDescription? result)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            result = null;
        }
        else
        {
            try
            {
                result = System.Text.Json.JsonSerializer.Deserialize<MsSqlDatabaseBackupDescription>(s, MsSqlHelper.SerializerOptions);
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                result = null;
            }
        }

        return result is not null;
    }

    public override string ToString() => System.Text.Json.JsonSerializer.Serialize(this, MsSqlHelper.SerializerOptions);
}

internal class MsSqlDatabaseBackupInfo
{
    public string? BackupName { get; set; }
    public string? BackupDescription { get; set; }

    public override string ToString()
    {
        return $"{nameof(BackupName)}:{BackupName}; {nameof(BackupDescription)}:{BackupDescription}";
    }
}

public class MsSqlDatabaseFile
{
    public const byte UnspecifiedFileType = byte.MaxValue;
    
    private byte? _fileType;

    public MsSqlDatabaseFile(string logicalName, string physicalName)
    {
        LogicalName = logicalName;
        PhysicalName = physicalName;
    }

    public byte FileType 
    { 
        // On the first read while unset, the getter stores UnspecifiedFileType (255), so reads
        // return 255 until the setter assigns a real type.
        get => _fileType ?? (_fileType = UnspecifiedFileType).Value;
        set => _fileType = value; 
    }
    
    public string LogicalName { get; set; }
    public string PhysicalName { get; set; } 

}

internal class MsSqlDatabaseRestoreInfo
{
    public int RestoreId { get; set; }
    public DateTime RestoreAt { get; set; }

    public override string ToString()
    {
        // The "o" round-trip format keeps the full date and time precision in the text.
        return $"{nameof(RestoreId)}:{RestoreId}; {nameof(RestoreAt)}:{RestoreAt:o}";
    }
}

public class MsSqlDatabaseRestoreParams : SourceObjectRestoreParams
{
    public MsSqlDatabaseRestoreParams(string targetObjectName, IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups, IEnumerable<MsSqlDatabaseFile> dbFiles) : base(targetObjectName, backups)
    {
        // Each file is rebuilt as a new instance, so later changes to the caller's file objects do
        // not reach these parameters. A null sequence is not enumerated and passes to OrEmpty as
        // null.
        DbFiles = (dbFiles?.Select(p => new MsSqlDatabaseFile(p.LogicalName, p.PhysicalName)
        {
            FileType = p.FileType
        }).ToArray()).OrEmpty();
    }

    public bool CloseConnections { get; init; }
    public bool VerifyOnly { get; init; }
    
    public IEnumerable<MsSqlDatabaseFile> DbFiles { get; }
}
