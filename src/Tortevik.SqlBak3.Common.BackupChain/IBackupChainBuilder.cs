using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.Common.BackupChain
{
	/// <summary>
	/// Backup chain builder interface.
	/// </summary>
	public interface IBackupChainBuilder
	{
		/// <summary>
		/// Gets the backup chain asynchronously.
		/// </summary>
		/// <typeparam name="T">Backup data record type implemented as IBackupItem.</typeparam>
		/// <param name="builderContext">Builder context.</param>
		/// <param name="restorePoint">Restore point.</param>
		/// <returns>The backup chain.</returns>
		IAsyncEnumerable<T> GetBackupChainAsync<T>(IBackupChainBuilderContext<T> builderContext, DateTimeOffset? restorePoint) where T : IBackupItem;
	}

	/// <summary>
	/// Backup chain builder context interface.
	/// </summary>
	/// <typeparam name="T">type of backup data record.</typeparam>
	public interface IBackupChainBuilderContext<T> where T : IBackupItem
	{
		/// <summary>
		/// Gets an array of backups asynchronously.
		/// </summary>
		/// <param name="backupTypes">The backup types.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The backups.</returns>
		Task<T[]> GetBackupsAsync(IEnumerable<BackupTypeEnum> backupTypes, CancellationToken cancellationToken = default);
	}
}
