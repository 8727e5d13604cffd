using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Dump;
using Tortevik.SqlBak3.App.Source.MySql.Helpers;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Source.MySql;

/// <summary>
/// The type, system or custom, follows from the name alone.
/// </summary>
internal class MySqlDatabase(string name) : SourceObject(name, MySqlHelper.GetObjectTypeByName(name))
{
  // The server's views of itself: mysqldump can't restore them.
  public override bool IsVisible => !MySqlHelper.EnumerateInformationDatabases().Contains(Name, StringComparer.OrdinalIgnoreCase);

  /// <summary>
  /// mysql and sys can be backed up, while information_schema and performance_schema cannot.
  /// </summary>
  public override bool IsBackupAllowed => IsVisible;
}

public class MySqlDatabaseBackupParams(SourceObject sourceObject, BackupTypeEnum backupType) : SourceObjectBackupParams(sourceObject, backupType)
{
  public bool? IncludeColumnStatistics { get; init; }

  public bool? IncludeEvents { get; init; }

  public bool? WriteHexAsBlob { get; init; }

  public bool? LockTabes { get; init; }

  public bool? UseSingleTransaction { get; init; }

  public string? DefaultCharacterSet { get; init; }
}

public class MySqlDatabaseRestoreParams(string sourceObjectName, string targetObjectName, IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups)
  : SourceObjectRestoreParams(targetObjectName, backups)
{
  public string SourceObjectName { get; } = sourceObjectName;

  /// <summary>
  /// Only check that the backups can be read; the database is left as it is.
  /// </summary>
  public bool VerifyOnly { get; init; }

  /// <summary>
  /// The binary log position of the restored dump: the binary log backups restore from there on.
  /// </summary>
  public long? SourceLogPosition { get; private set; }

  /// <summary>
  /// ??= keeps the first position taken. Backups restore oldest first, so the earliest dump's
  /// position wins.
  /// </summary>
  internal void UpdateFrom(DumpFileInfo dumpFileInfo) => SourceLogPosition ??= dumpFileInfo.SourceLogPosition;
}
