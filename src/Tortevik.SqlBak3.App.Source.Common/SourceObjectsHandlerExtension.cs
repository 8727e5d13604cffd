using Tortevik.TemporaryObjects;

namespace Tortevik.SqlBak3.App.Source.Common;

/// <summary>
/// Provides extension methods for the <see cref="ISourceObjectsHandler"/> interface.
/// This class includes methods to manage backup files, such as registering and unregistering them.
/// </summary>
public static class ISourceObjectsHandlerExtension
{
    /// <summary>
    /// Registers one or more backup files with the <see cref="ISourceObjectsHandler"/>.
    /// </summary>
    /// <param name="handler">
    /// An instance of <see cref="ISourceObjectsHandler"/> used to manage backup files.
    /// </param>
    /// <param name="paths">
    /// One or more file paths representing the backup files to be registered. This parameter is defined using the
    /// <see cref="ParamArrayAttribute"/>, allowing you to specify multiple backup files in a single call.
    /// </param>
    public static void RegisterBackupFiles(this ISourceObjectsHandler handler, ITemporaryObjectsHandler temporaryObjectsHandler,
        params string[] paths) => handler.RegisterBackupFiles(temporaryObjectsHandler, paths);

    /// <summary>
    /// Unregisters one or more backup file paths using the ISourceObjectsHandler interface.
    /// </summary>
    /// <param name="handler">
    /// An instance of ISourceObjectsHandler that manages the source objects and their associated backup files.
    /// </param>
    /// <param name="paths">
    /// An array of file paths that represent the backup files to be unregistered from the handler.
    /// </param>
    public static void UnregisterBackupFiles(this ISourceObjectsHandler handler, ITemporaryObjectsHandler temporaryObjectsHandler,
        params string[] paths) => handler.UnregisterBackupFiles(temporaryObjectsHandler, paths);
}
