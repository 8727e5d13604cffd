/*
 * Describes one storage that a restore draws backups from: its id, display name and type, the
 * handler for its objects, the directory id to look in, and the backup kinds it holds. All members
 * must be set at creation.
 */
using System.Collections.Generic;
using Tortevik.SqlBak3.App.Storage.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.App.Job.Restore.BackupChain;

public sealed class StorageInfo
{
	public required string Id { get; init; }
	
	public required string StorageName { get; init; }
	
	public required StorageTypeEnum StorageType { get; init; }
	
	public required IStorageObjectsHandler Handler { get; init; }
	
	public required StorageObjectId DirectoryId { get; init; }

	public required IEnumerable<BackupKindEnum> BackupKinds { get; init; }
}
