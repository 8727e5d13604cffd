/*
 * Template base for source handlers. Each public ISourceObjectsHandler member passes its arguments
 * unchanged to a protected abstract Do… member. GetObjectTypeAsync is the exception: it stays
 * public and abstract. The backup-file registration pair is virtual and by default hands the paths
 * straight to the temporary-objects handler. ResolvePathAsync gives derived handlers a two-step
 * path resolution, generic variables first and the source's own after.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.TemporaryObjects;
using Tortevik.Utils.Security;

namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// The base of the source handlers: the public members hand the work on to the source's own <c>Do…</c> members.
/// </summary>
public abstract class AbstractSourceObjectsHandler : ISourceObjectsHandler
{
    /// <summary>
    /// Either dependency may be null, so every use in a derived handler has to allow for a missing
    /// protector or logger.
    /// </summary>
    protected AbstractSourceObjectsHandler(IStringProtector? stringProtector, ILogger? logger)
    {
        StringProtector = stringProtector;
        Logger = logger;
    }

    protected IStringProtector? StringProtector { get; }

    protected ILogger? Logger { get; }

    protected abstract Task<SourceObjectBackup> DoBackupObjectAsync(SourceObjectBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken);

    protected abstract Task DoRestoreObjectAsync(SourceObjectRestoreParams restoreParams, ObjectRestoreContext context, CancellationToken cancellationToken);

    protected abstract Task<string> DoResolvePathAsync(IPathResolver pathResolver, string path, CancellationToken cancellationToken);

    protected abstract Task<string> DoGetSourceInfoAsync(CancellationToken cancellationToken);

    public abstract Task<SourceObjectTypeEnum> GetObjectTypeAsync(string name, CancellationToken cancellationToken = default);

    protected abstract Task<SourceObject> DoGetObjectAsync(string name, CancellationToken cancellationToken);

    protected abstract IAsyncEnumerable<SourceObject> DoGetObjectsAsync();

    protected abstract Task<SourceScriptExecuteResultEnum> DoExecuteScriptAsync(SourceScript script, ScriptExecuteContext context, CancellationToken cancellationToken);

    /// <summary>
    /// The public wrappers add nothing: no validation, logging or exception wrapping happens here,
    /// so each Do… override alone decides which exceptions callers see.
    /// </summary>
    public Task<string> GetSourceInfoAsync(CancellationToken cancellationToken = default) => DoGetSourceInfoAsync(cancellationToken);

    public Task<SourceObject> GetObjectAsync(string name, CancellationToken cancellationToken = default) => DoGetObjectAsync(name, cancellationToken);

    public IAsyncEnumerable<SourceObject> GetObjectsAsync() => DoGetObjectsAsync();

    public Task<SourceObjectBackup> BackupObjectAsync(SourceObjectBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken = default)
        => DoBackupObjectAsync(backupParams, context, cancellationToken);

    public Task RestoreObjectAsync(SourceObjectRestoreParams restoreParams, ObjectRestoreContext context, CancellationToken cancellationToken = default)
        => DoRestoreObjectAsync(restoreParams, context, cancellationToken);

    public Task<SourceScriptExecuteResultEnum> ExecuteScriptAsync(SourceScript script, ScriptExecuteContext context, CancellationToken cancellationToken = default)
        => DoExecuteScriptAsync(script, context, cancellationToken);

    /// <summary>
    /// By default the paths are registered as plain files. A source whose backup files need other
    /// handling overrides both this method and UnregisterBackupFiles, as the SQL Server handler
    /// does.
    /// </summary>
    public virtual void RegisterBackupFiles(ITemporaryObjectsHandler temporaryObjectsHandler, IEnumerable<string> paths) => temporaryObjectsHandler.RegisterFiles(paths);

    public virtual void UnregisterBackupFiles(ITemporaryObjectsHandler temporaryObjectsHandler, IEnumerable<string> paths) => temporaryObjectsHandler.UnregisterFiles(paths);

    /// <summary>
    /// Replaces the path's variables (<c>%name%</c>), then lets the source resolve what is left.
    /// </summary>
    protected async Task<string> ResolvePathAsync(IPathResolver pathResolver, string path, CancellationToken cancellationToken)
    {
        // The generic resolver runs first, and whatever it leaves is handed to DoResolvePathAsync.
        // In the SQL Server handler that step fills the server folder variables and opens a
        // connection only if a variable remains.
        var resolvedPath = await pathResolver.ResolvePathAsync(path, null, cancellationToken).ConfigureAwait(false);
        return await DoResolvePathAsync(pathResolver, resolvedPath, cancellationToken).ConfigureAwait(false);
    }
}
