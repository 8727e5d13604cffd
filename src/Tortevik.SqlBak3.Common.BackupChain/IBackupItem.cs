/*
 * Exposes a backup's time and type, with a default display string combining both.
 */
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.Common.BackupChain;

public interface IBackupItem
{
	DateTimeOffset BackupAt { get; }

	BackupTypeEnum BackupType { get; }


	public string AsString() => $"{BackupType} at {BackupAt:u}";
}
