/*
 * Describes a backup by time and type; AsString prints the type, then the time in universal
 * sortable format.
 */
using System;
using JetBrains.Annotations;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.Common.Cleanup;

[PublicAPI]
public interface IBackupItem {
    public DateTimeOffset BackupAt { get; }
    public BackupTypeEnum BackupType { get; }

    public string AsString() => $"{BackupType} at {BackupAt:u}";
}
