/*
 * Contract for one source. It covers describing the source, listing and looking up its objects,
 * backing up and restoring one object within a job context, and running scripts. It also covers
 * registering and unregistering backup files with a temporary-objects handler.
 */
using Tortevik.SqlBak3.Common.Source;
using Tortevik.TemporaryObjects;

namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// Lists, backs up and restores the objects (databases) of a source, and runs scripts on it.
/// </summary>
public interface ISourceObjectsHandler
{
    Task<string> GetSourceInfoAsync(CancellationToken cancellationToken = default);

    Task<SourceObjectTypeEnum> GetObjectTypeAsync(string name, CancellationToken cancellationToken = default);

    Task<SourceObject> GetObjectAsync(string name, CancellationToken cancellationToken = default);

    IAsyncEnumerable<SourceObject> GetObjectsAsync();

    Task<SourceObjectBackup> BackupObjectAsync(SourceObjectBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken = default);

    Task RestoreObjectAsync(SourceObjectRestoreParams restoreParams, ObjectRestoreContext context, CancellationToken cancellationToken = default);

    Task<SourceScriptExecuteResultEnum> ExecuteScriptAsync(SourceScript script, ScriptExecuteContext context, CancellationToken cancellationToken = default);

    /// <summary>
    /// Register and unregister take the same list of paths; AbstractSourceObjectsHandler's default
    /// passes them straight to the temporary-objects handler.
    /// </summary>
    void RegisterBackupFiles(ITemporaryObjectsHandler temporaryObjectsHandler, IEnumerable<string> paths);

    void UnregisterBackupFiles(ITemporaryObjectsHandler temporaryObjectsHandler, IEnumerable<string> paths);
}
