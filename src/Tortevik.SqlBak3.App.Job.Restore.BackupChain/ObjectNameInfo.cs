/*
 * Pairs an object name with an array of backup types, and both must be set at creation.
 */
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Job.Restore.BackupChain;

internal sealed class ObjectNameInfo
{
	public required string ObjectName { get; init; }

	public required BackupTypeEnum[] BackupTypes { get; init; }
}
