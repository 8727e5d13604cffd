/*
 * Represents one backup, identified by time and type, together with the storage locations that
 * hold it. Each location pairs a storage id with file entries, and each entry links backup file
 * metadata to the storage file that carries it.
 */
using System;
using System.Collections.Generic;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Job.Restore.BackupChain;

internal class BackupItem : IBackupItem
{
	private readonly List<BackupLocationInfo> _backupLocations;

	public BackupItem(DateTimeOffset backupAt, BackupTypeEnum backupType, IEnumerable<BackupLocationInfo>? backupLocations)
	{
		BackupAt = backupAt;
		BackupType = backupType;
		// Locations are copied into a list this item owns, so a later AddBackupLocation never
		// changes the caller's collection.
		_backupLocations = backupLocations.IsNullOrEmpty() ? [] : [..backupLocations];
	}

	public DateTimeOffset BackupAt { get; }
	
	public BackupTypeEnum BackupType { get; }
	
	public IEnumerable<BackupLocationInfo> BackupLocations => _backupLocations;

	/// <summary>
	/// Appends as given, with no check for a storage id that is already present.
	/// </summary>
	internal void AddBackupLocation(BackupLocationInfo backupLocation) => _backupLocations.Add(backupLocation);

	public class BackupLocationInfo
	{
		public BackupLocationInfo(string storageId, IEnumerable<BackupItemFileInfo> files)
		{
			StorageId = storageId;
			Files = files.ToArrayIfNotArray();
		}

		public string StorageId { get; }
		
		public IEnumerable<BackupItemFileInfo> Files { get; }
	}

	/// <summary>
	/// Each entry ties a backup file's metadata to the storage file that holds it.
	/// </summary>
	public class BackupItemFileInfo
	{
		public BackupItemFileInfo(ObjectBackupFileInfo backupFileInfo, StorageFile storageFile)
		{
			BackupFileInfo = backupFileInfo;
			StorageFile = storageFile;
		}

		public ObjectBackupFileInfo BackupFileInfo { get; }
		
		public StorageFile StorageFile { get; }
	}
}
