/*
 * Keeps one scope's list of registered objects and forwards every count change to the shared
 * context, which does the actual deletion. Register records a new entry and increments; unregister
 * and release remove one matching entry and decrement, release also asking for deletion at zero.
 * Dispose releases everything left, files before directories, and BeginScope makes a scope with
 * its own list over the same context.
 */
namespace Tortevik.TemporaryObjects
{
    internal sealed class TemporaryObjectsHandler : ITemporaryObjectsHandler
    {
        private readonly ITemporaryObjectsHandlerContext _context;
        /// <summary>
        /// May hold duplicate type-and-path entries, one per registration; it is also the lock
        /// object.
        /// </summary>
        private readonly List<ITemporaryObject> _temporaryObjects = new();

        public TemporaryObjectsHandler(ITemporaryObjectsHandlerContext context)
        {
            _context = context;
        }


        private void UnregisterObjectInternal(TemporaryObjectTypeEnum temporaryObjectType, string path, bool deleteObject)
        {
            lock (_temporaryObjects)
            {
                // Only the first match is removed, so a path registered twice in this scope needs
                // two calls.
                var temporaryObject = _temporaryObjects
                    .Where(p => p.TemporaryObjectType == temporaryObjectType)
                    .Where(p => p.Path == path)
                    .FirstOrDefault();

                if (temporaryObject is not null)
                {
                    _context.DecObjectCounter(temporaryObject, deleteObject);

                    // Paths not registered in this scope are ignored, so other scopes' counts stay
                    // untouched.
                    _temporaryObjects.Remove(temporaryObject);
                }
            }
        }

        private void Cleanup()
        {
            lock (_temporaryObjects)
            {
                // The order is File, Directory, BackupFile, so files inside a temporary directory
                // are released before the directory itself is deleted.
                var temporaryObjectTypeEnumList = Enum.GetValues<TemporaryObjectTypeEnum>().OrderBy(p => p.GetProcessingOrder());
                foreach (var temporaryObjectType in temporaryObjectTypeEnumList)
                {
                    var temporaryObjects = _temporaryObjects.Where(p => p.TemporaryObjectType == temporaryObjectType).ToArray();
                    foreach (var temporaryObject in temporaryObjects)
                    {
                        UnregisterObjectInternal(temporaryObject.TemporaryObjectType, temporaryObject.Path, true);
                        _temporaryObjects.Remove(temporaryObject);
                    }
                }

                // Releases entries whose type is not a defined enum value, such as a cast number,
                // which the loop above never visits.
                foreach (var temporaryObject in _temporaryObjects.ToArray())
                {
                    UnregisterObjectInternal(temporaryObject.TemporaryObjectType, temporaryObject.Path, true);
                    _temporaryObjects.Remove(temporaryObject);
                }
            }
        }


        public void RegisterObject(TemporaryObjectTypeEnum temporaryObjectType, string path)
        {
            lock (_temporaryObjects)
            {
                var temporaryObject = new TemporaryObject { Path = path, TemporaryObjectType = temporaryObjectType };

                _context.IncObjectCounter(temporaryObject);

                _temporaryObjects.Add(temporaryObject);
            }
        }

        public void UnregisterObject(TemporaryObjectTypeEnum temporaryObjectType, string path) => UnregisterObjectInternal(temporaryObjectType, path, false);

        public void ReleaseObject(TemporaryObjectTypeEnum temporaryObjectType, string path) => UnregisterObjectInternal(temporaryObjectType, path, true);


        public ITemporaryObjectsHandler BeginScope() => new TemporaryObjectsHandler(_context);

        public void Dispose() => Cleanup();



        private class TemporaryObject : ITemporaryObject
        {
            public TemporaryObjectTypeEnum TemporaryObjectType { get; set; }
            public required string Path { get; set; }
        }
    }
}
