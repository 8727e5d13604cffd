namespace Tortevik.SqlBak3.Common.Backup;

/// <summary>
/// What a source type records about a backup beside its files (e.g. a MySQL binary log position).
/// </summary>
public abstract class BackupSpecificInfo
{
}
