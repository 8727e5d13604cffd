/*
 * Shorthand wrappers that fix the object type to File or Directory and forward each path, singly
 * or from a sequence or array, to the handler's register, unregister or release method. The loops
 * call the handler once per path in order, so a duplicate path is registered twice and needs two
 * releases, and an exception on one path stops the rest. BackupFile has no wrappers here and goes
 * through the handler methods directly.
 */
namespace Tortevik.TemporaryObjects
{
    public static class ITemporaryObjectsHandlerExtension
    {
        /// <summary>
        /// Each call adds one count in the shared context, so it must be balanced by one
        /// UnregisterFile or ReleaseFile, or by disposing the handler.
        /// </summary>
        public static void RegisterFile(this ITemporaryObjectsHandler handler, string path) => handler.RegisterObject(TemporaryObjectTypeEnum.File, path);

        /// <summary>
        /// The sequence is enumerated once; a null sequence throws from foreach.
        /// </summary>
        public static void RegisterFiles(this ITemporaryObjectsHandler handler, IEnumerable<string> paths)
        {
            foreach (var path in paths)
                handler.RegisterObject(TemporaryObjectTypeEnum.File, path);
        }

        /// <summary>
        /// With no arguments the params array is empty and nothing is registered.
        /// </summary>
        public static void RegisterFiles(this ITemporaryObjectsHandler handler, params string[] paths)
        {
            foreach (var path in paths)
                handler.RegisterObject(TemporaryObjectTypeEnum.File, path);
        }

        /// <summary>
        /// Drops one count without deleting, so the file stays on disk even if this was the last
        /// reference.
        /// </summary>
        public static void UnregisterFile(this ITemporaryObjectsHandler handler, string path) => handler.UnregisterObject(TemporaryObjectTypeEnum.File, path);

        public static void UnregisterFiles(this ITemporaryObjectsHandler handler, IEnumerable<string> paths)
        {
            foreach (var path in paths)
                handler.UnregisterObject(TemporaryObjectTypeEnum.File, path);
        }

        public static void UnregisterFiles(this ITemporaryObjectsHandler handler, params string[] paths)
        {
            foreach (var path in paths)
                handler.UnregisterObject(TemporaryObjectTypeEnum.File, path);
        }

        /// <summary>
        /// Drops one count and, if that leaves zero across all scopes, deletes the file through the
        /// removers.
        /// </summary>
        public static void ReleaseFile(this ITemporaryObjectsHandler handler, string path) => handler.ReleaseObject(TemporaryObjectTypeEnum.File, path);

        public static void ReleaseFiles(this ITemporaryObjectsHandler handler, IEnumerable<string> paths)
        {
            foreach (var path in paths)
                handler.ReleaseObject(TemporaryObjectTypeEnum.File, path);
        }

        public static void ReleaseFiles(this ITemporaryObjectsHandler handler, params string[] paths)
        {
            foreach (var path in paths)
                handler.ReleaseObject(TemporaryObjectTypeEnum.File, path);
        }


        /// <summary>
        /// On dispose, directories are released after files and are deleted recursively.
        /// </summary>
        public static void RegisterDirectory(this ITemporaryObjectsHandler handler, string path) => handler.RegisterObject(TemporaryObjectTypeEnum.Directory, path);

        public static void RegisterDirectories(this ITemporaryObjectsHandler handler, IEnumerable<string> paths)
        {
            foreach (var path in paths)
                handler.RegisterObject(TemporaryObjectTypeEnum.Directory, path);
        }

        public static void RegisterDirectories(this ITemporaryObjectsHandler handler, params string[] paths)
        {
            foreach (var path in paths)
                handler.RegisterObject(TemporaryObjectTypeEnum.Directory, path);
        }

        /// <summary>
        /// Matches only entries registered as Directory; the same path registered as File is a
        /// separate entry.
        /// </summary>
        public static void UnregisterDirectory(this ITemporaryObjectsHandler handler, string path) => handler.UnregisterObject(TemporaryObjectTypeEnum.Directory, path);

        public static void UnregisterDirectories(this ITemporaryObjectsHandler handler, IEnumerable<string> paths)
        {
            foreach (var path in paths)
                handler.UnregisterObject(TemporaryObjectTypeEnum.Directory, path);
        }

        public static void UnregisterDirectories(this ITemporaryObjectsHandler handler, params string[] paths)
        {
            foreach (var path in paths)
                handler.UnregisterObject(TemporaryObjectTypeEnum.Directory, path);
        }

        /// <summary>
        /// Releasing a directory still held by another scope only lowers its count; deletion
        /// happens when the last holder releases it.
        /// </summary>
        public static void ReleaseDirectory(this ITemporaryObjectsHandler handler, string path) => handler.ReleaseObject(TemporaryObjectTypeEnum.Directory, path);

        public static void ReleaseDirectories(this ITemporaryObjectsHandler handler, IEnumerable<string> paths)
        {
            foreach (var path in paths)
                handler.ReleaseObject(TemporaryObjectTypeEnum.Directory, path);
        }

        public static void ReleaseDirectories(this ITemporaryObjectsHandler handler, params string[] paths)
        {
            foreach (var path in paths)
                handler.ReleaseObject(TemporaryObjectTypeEnum.Directory, path);
        }
    }
}
