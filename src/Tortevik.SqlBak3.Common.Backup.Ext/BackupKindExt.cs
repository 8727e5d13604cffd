/*
 * Lists the backup kinds other than Unknown, caching that array after the first call, and ranks
 * kinds by priority.
 */
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.Common.Backup.Ext;

public static class BackupKindExt
{
	private static BackupKindEnum[]? _knownBackupKinds;


	public static IEnumerable<BackupKindEnum> EnumerateKnownBackupKinds()
	{
		var knownBackupKinds = _knownBackupKinds;
		knownBackupKinds ??= _knownBackupKinds = Enum.GetValues<BackupKindEnum>().Where(p => p != BackupKindEnum.Unknown).ToArray();

		return knownBackupKinds;
	}

	/// <summary>
	/// Any other kind gets a value near int.MinValue, below these three kinds.
	/// </summary>
	public static int GetPriority(this BackupKindEnum backupKind) => backupKind switch
	{
		BackupKindEnum.Full => int.MaxValue,
		BackupKindEnum.Differential => int.MaxValue - 1,
		BackupKindEnum.Incremental => int.MaxValue - 2,
		_ => int.MinValue + (short)backupKind,
	};
}
