/*
 * Searches a set of storages for the backup files of one object and groups them into backup items
 * for a restore chain. GetBackupsAsync drains EnumerateItemsAsync, which walks each storage and
 * each object-name entry from GetObjectNameInfos, lists files by a name mask and keeps those whose
 * parsed name fits the requested types and source. Matches are grouped by backup type and time, so
 * one backup held on several storages becomes one item with a location per storage. Search,
 * progress and summary messages go to the job run logger when one is given.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils;
using System.Runtime.CompilerServices;
using Strings = Tortevik.SqlBak3.Common.Resources.Job.JobRunLogStrings;

namespace Tortevik.SqlBak3.App.Job.Restore.BackupChain.Impl
{
	internal class BackupChainBuilderContext
		: IBackupChainBuilderContext<BackupItem>
	{
		public BackupChainBuilderContext(
			IEnumerable<StorageInfo> storageInfos,
			string objectName,
			string? sourceId,
			IJobRunLogger? jobRunLogger,
			ILogger? logger
		)
		{
			this.StorageInfos = storageInfos;
			this.ObjectName = objectName;
			this.SourceId = sourceId;
			this.JobRunLogger = jobRunLogger;
			this.Logger = logger;
		}

		protected IEnumerable<StorageInfo> StorageInfos { get; }
		protected string ObjectName { get; }
		protected string? SourceId { get; }
		protected IJobRunLogger? JobRunLogger { get; }
		protected ILogger? Logger { get; }

		public async Task<BackupItem[]> GetBackupsAsync(IEnumerable<BackupTypeEnum> backupTypes, CancellationToken cancellationToken = default)
		{
			if (JobRunLogger is not null)
				await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, nameof(Strings.BackupsSearchI1), ("count", StorageInfos.Count().ToParameterValue()), cancellationToken).ConfigureAwait(false);

			BackupItem[] objectBackupFiles;
			using (var progressBar = JobRunLogger is null ? null
				: await JobRunLogger.WriteProgressBarAsync(JobRunLogLevelEnum.Info, nameof(Strings.FilesFoundI1), "count", 0, cancellationToken: cancellationToken).ConfigureAwait(false)
			)
			{
				// The enumeration is fully drained inside the using block, so the progress bar is
				// disposed only after every storage is searched. Grouping by (type, time) means a
				// full backup at the same moment found on storages A and B yields one BackupItem
				// with two locations.
				objectBackupFiles = (await this.EnumerateItemsAsync(GetObjectNameInfos(), backupTypes.ToArray()!, progressBar)
						.ToArrayAsync(cancellationToken).ConfigureAwait(false))
					.GroupBy(p => (p.Item2.BackupFileInfo.BackupType, p.Item2.BackupFileInfo.BackupAt))
					.Select(g => {
						// Inside a group, files are regrouped by storage id, so each location
						// lists every file of that backup held on that one storage.
						var locations = g.GroupBy(p => p.Item1).Select(l => new BackupItem.BackupLocationInfo(l.Key, l.Select(p => p.Item2))).ToArray();
						return new BackupItem(g.Key.Item2, g.Key.Item1, locations);
					})
					.ToArray();
			}

			if (JobRunLogger is not null)
				await JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, nameof(Strings.BackupsFoundI1), ("obj-name", ObjectName), ("count", objectBackupFiles.Length.ToParameterValue()), ("storage-name", string.Join(", ", StorageInfos.Select(p => p.StorageName))), cancellationToken).ConfigureAwait(false);
			return objectBackupFiles;
		}

		/// <summary>
		/// The default is a single entry with BackupTypes null, which lets every requested type
		/// apply to the object name; subclasses override this to search more names.
		/// </summary>
		protected virtual ObjectNameInfo[] GetObjectNameInfos() =>
			new ObjectNameInfo[] { new ObjectNameInfo() { ObjectName = ObjectName, BackupTypes = null } };

		private async IAsyncEnumerable<(string, BackupItem.BackupItemFileInfo)> EnumerateItemsAsync(
			ObjectNameInfo[] objectNameInfos,
			BackupTypeEnum[] backupTypes,
			IProgressBar? progressBar,
			[EnumeratorCancellation] CancellationToken cancellationToken = default
		)
		{
			int count = 0;
			// The first source id seen across all storages and names is remembered, and a later
			// match with a different id throws, so every returned file shares one source id.
			string? sourceId = null;
			foreach (var storage in this.StorageInfos)
			{
				this.Logger?.LogTrace("Search for backups on \"{storageName}\" {storageType} storage.",
					storage.StorageName,
					storage.StorageType.GetDisplayName()
				);

				// Requested types are cut down to those whose backup kind this storage supports; a
				// storage supporting none is skipped with a warning.
				var bkTypes = backupTypes.Where(p => storage.BackupKinds.Contains(p.GetBackupKind())).ToArray();

				if (bkTypes.Length == 0)
				{
					this.Logger?.LogWarning("Search for the required types of backups is not provided on \"{storageName}\" {storageType} storage.",
						storage.StorageName,
						storage.StorageType.GetDisplayName()
					);
					continue;
				}

				foreach (var oni in objectNameInfos)
				{
					string objectName = oni.ObjectName;
					BackupTypeEnum[]? bkTypes2;

					if (oni.BackupTypes is null)
					{
						bkTypes2 = bkTypes;
					}
					else
					{
						// An entry with its own type list narrows the storage's types by
						// intersection; an empty result skips only this name on this storage.
						bkTypes2 = bkTypes.Intersect(oni.BackupTypes).ToArray();
						if (bkTypes2.Length == 0)
						{
							this.Logger?.LogWarning("Search for the required types of backups is not provided for object with name \"{objectName}\" on \"{storageName}\" {storageType} storage.",
								objectName,
								storage.StorageName,
								storage.StorageType.GetDisplayName()
							);
							continue;
						}
					}

					string objectNameEscaped = storage.Handler.EscapeObjectName(objectName);

					// With escaped name "db" and SourceId "s1" the mask is "db_s1_*.*", otherwise
					// "db_*.*". The mask only prefilters the listing; the parsed name is compared
					// exactly below.
					string mask = this.SourceId is null ? $"{objectNameEscaped}_*.*" : $"{objectNameEscaped}_{this.SourceId}_*.*";
					this.Logger?.LogTrace("Draft mask: \"{mask}\".", mask);

					await foreach (StorageObject item in storage.Handler
						.EnumerateObjectsAsync(storage.DirectoryId, mask, StorageObjectTypeEnum.File)
						.WithCancellation(cancellationToken).ConfigureAwait(false)
					)
					{
						// A file is kept only if its name parses for these types, its parsed
						// object name equals the escaped name, its source id matches SourceId when
						// one is set, and its type is in bkTypes2.
						if (item is StorageFile item2
							&& ObjectBackupFileInfo.TryGetObjectBackupFileInfo(item2.Name, bkTypes2, out var afInfo)
							&& afInfo.ObjectName == objectNameEscaped
							&& (this.SourceId is null || afInfo.SourceId == this.SourceId)
							&& bkTypes2.Contains(afInfo.BackupType)
						)
						{
							if (sourceId is null)
							{
								sourceId = afInfo.SourceId;
							}
							else if (sourceId != afInfo.SourceId)
							{
								throw new Exception(Strings.BackupChainMultiplieSourcesError);
							}
							yield return (storage.Id, new BackupItem.BackupItemFileInfo(afInfo, item2));

							// The count runs across all storages and names, so the bar shows the
							// total matched so far.
							if (progressBar is not null)
								await this.UpdateProgressBarAsync(progressBar, ++count, cancellationToken).ConfigureAwait(false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Any failure here is swallowed so the search goes on; only failures not caused by
		/// cancellation are logged as warnings.
		/// </summary>
		private async Task UpdateProgressBarAsync(IProgressBar progressBar, int value, CancellationToken cancellationToken)
		{
			try
			{
				await progressBar.SetValueAsync(value, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				if (!e.IsCancellationException(cancellationToken, ensureCancellationTokenIsSame: false))
					this.Logger?.LogWarning(e, "The storage search progress notification has failed.");
			}
		}
	}
}
