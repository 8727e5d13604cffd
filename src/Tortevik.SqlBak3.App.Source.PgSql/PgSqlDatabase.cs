using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.PgSql.Helpers;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Source.PgSql;

/// <summary>
/// The object type follows from the name alone. postgres, template0 and template1 are system
/// databases.
/// </summary>
internal class PgSqlDatabase(string name) : SourceObject(name, PgSqlHelper.GetObjectTypeByName(name))
{
  // template0 takes no connections, so pg_dump can't read it.
  public override bool IsVisible => Name != PgSqlHelper.Template0DatabaseName;

  /// <summary>
  /// Backup is allowed exactly when the database is visible, so template0 is never backed up.
  /// </summary>
  public override bool IsBackupAllowed => IsVisible;
}

public class PgSqlDatabaseBackupParams(SourceObject sourceObject, BackupTypeEnum backupType) : SourceObjectBackupParams(sourceObject, backupType);

public class PgSqlDatabaseRestoreParams(string sourceObjectName, string targetObjectName, IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups)
  : SourceObjectRestoreParams(targetObjectName, backups)
{
  /// <summary>
  /// Kept beside TargetObjectName. A restore always writes into the target name.
  /// </summary>
  public string SourceObjectName { get; } = sourceObjectName;

  /// <summary>
  /// Only check that the backups can be read; the database is left as it is.
  /// </summary>
  public bool VerifyOnly { get; init; }
}
