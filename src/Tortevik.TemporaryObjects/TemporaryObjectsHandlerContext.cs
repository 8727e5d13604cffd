/*
 * Holds one reference count per type-and-path pair, shared by every handler scope built on it, and
 * deletes an object when its count returns to zero and deletion was requested. Removers are tried
 * in the given order, with a built-in file-system remover appended last when none was supplied;
 * the first one that reports success ends the attempt. All count changes and deletions run under
 * one lock on the list.
 */
using Microsoft.Extensions.Logging;
using Tortevik.Utils;

namespace Tortevik.TemporaryObjects
{
    internal sealed class TemporaryObjectsHandlerContext : ITemporaryObjectsHandlerContext
    {
        private readonly ILogger? _logger;
        private readonly IEnumerable<ITemporaryObjectRemover> _removers;
        /// <summary>
        /// Holds only entries with a count above zero; an entry is removed as soon as it reaches
        /// zero.
        /// </summary>
        private readonly List<TemporaryObject> _temporaryObjects = new();

        public TemporaryObjectsHandlerContext(ILogger<TemporaryObjectsHandlerContext>? logger = null,
                                              IEnumerable<ITemporaryObjectRemover>? removers = null)
        {
            _logger = logger;

            removers ??= Array.Empty<ITemporaryObjectRemover>();
            // The check compares the exact type, so a subclass of FileSystemObjectRemover does not
            // prevent the default one from being appended.
            if (removers.Where(p => p.GetType() == typeof(FileSystemObjectRemover)).Any())
                _removers = removers.ToArrayIfNotArray();
            else
                _removers = [.. removers, new FileSystemObjectRemover()];
        }


        public void IncObjectCounter(ITemporaryObject temporaryObject)
        {
            lock (_temporaryObjects)
            {
                var temporaryObjectForInc =
                    _temporaryObjects.Where(p => p.TemporaryObjectType == temporaryObject.TemporaryObjectType).Where(p => p.Path == temporaryObject.Path).FirstOrDefault();

                // The first registration of a pair creates the entry at 1 and later ones increment
                // it; two scopes registering the same file give a count of 2.
                if (temporaryObjectForInc is null)
                {
                    temporaryObjectForInc = new TemporaryObject
                    {
                        TemporaryObjectType = temporaryObject.TemporaryObjectType,
                        Path = temporaryObject.Path,
                        Counter = 1
                    };

                    _temporaryObjects.Add(temporaryObjectForInc);
                }
                else
                    temporaryObjectForInc.Counter++;

                _logger?.LogTrace("Increment temporary object counter. Object type: \"{objectType}\", Path: \"{path}\", Counter: \"{counter}\".", temporaryObject.TemporaryObjectType, temporaryObject.Path, temporaryObjectForInc.Counter);
            }
        }

        public void DecObjectCounter(ITemporaryObject temporaryObject, bool deleteObjectIfCounterIsZero)
        {
            lock (_temporaryObjects)
            {
                var temporaryObjectForDec = _temporaryObjects
                    .Where(p => p.TemporaryObjectType == temporaryObject.TemporaryObjectType)
                    .Where(p => p.Path == temporaryObject.Path)
                    .FirstOrDefault();

                // Decrementing a pair with no entry does nothing, so counts never go below zero.
                if (temporaryObjectForDec is not null)
                {
                    temporaryObjectForDec.Counter--;

                    _logger?.LogTrace("Decrement temporary object counter. Object type: \"{objectType}\", Path: \"{path}\", Counter: \"{counter}\".", temporaryObject.TemporaryObjectType, temporaryObject.Path, temporaryObjectForDec.Counter);

                    if (temporaryObjectForDec.Counter == 0)
                    {
                        // The entry is dropped even without deletion, so after an unregister to
                        // zero the object is no longer tracked and a later register starts at 1.
                        _temporaryObjects.Remove(temporaryObjectForDec);

                        if (deleteObjectIfCounterIsZero)
                        {
                            _logger?.LogTrace("Deleting temporary object. Object type: \"{objectType}\", Path: \"{path}\".", temporaryObject.TemporaryObjectType, temporaryObject.Path);

                            // Deletion runs while the lock is held, so other count changes wait
                            // for the disk work to finish.
                            DeleteObject(temporaryObject.TemporaryObjectType, temporaryObject.Path);
                        }
                    }
                }
            }
        }

        private void DeleteObject(TemporaryObjectTypeEnum temporaryObjectType, string path)
        {
            // If every remover returns false, the object stays on disk with nothing reported
            // beyond what the removers log.
            foreach (var remover in _removers)
            {
                if (remover.RemoveObject(temporaryObjectType, path, _logger))
                    break;
            }
        }



        private class TemporaryObject : ITemporaryObject
        {
            public required string Path { get; set; }
            public TemporaryObjectTypeEnum TemporaryObjectType { get; set; }
            public int Counter { get; set; }
        }
    }
}
