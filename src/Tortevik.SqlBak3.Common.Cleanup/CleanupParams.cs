/*
 * Keeps the keep settings for each backup kind together with the backup kinds that are stored,
 * both exposed read-only.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JetBrains.Annotations;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Cleanup;

[PublicAPI]
public sealed class CleanupParams(IDictionary<BackupKindEnum, KeepSettings> keepSettings, IEnumerable<BackupKindEnum> storedBackupKinds) {
    /// <summary>
    /// ReadOnlyDictionary wraps the given dictionary rather than copying it, so caller changes
    /// still show through.
    /// </summary>
    public ReadOnlyDictionary<BackupKindEnum, KeepSettings> KeepSettings { get; } = new ReadOnlyDictionary<BackupKindEnum, KeepSettings>(keepSettings);
    
    public BackupKindEnum[] StoredBackupKinds { get; } = storedBackupKinds.ToArrayIfNotArray();
}
