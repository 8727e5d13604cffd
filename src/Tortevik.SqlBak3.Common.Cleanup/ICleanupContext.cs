using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.Common.Cleanup
{
	/// <summary>
	/// Cleanup context interface.
	/// </summary>
	public interface ICleanupContext
	{
		/// <summary>
		/// Gets the backups asynchronously.
		/// </summary>
		/// <param name="backupTypes">The backup types.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task containing the list of backups.</returns>
		Task<IEnumerable<IBackupItem>> GetBackupsAsync(IEnumerable<BackupTypeEnum> backupTypes, CancellationToken cancellationToken);

		/// <summary>
		/// Deletes the backup file or directory on persistent storage asynchronously.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task.</returns>
		Task DeleteBackupAsync(IBackupItem backupItem, CancellationToken cancellationToken);
	}
}
