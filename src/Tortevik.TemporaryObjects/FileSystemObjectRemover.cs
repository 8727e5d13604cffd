/*
 * Deletes files and directories from disk for the context. It returns true only when an existing
 * object of a handled type was actually deleted, which tells the context to stop trying further
 * removers.
 */
using Microsoft.Extensions.Logging;

namespace Tortevik.TemporaryObjects
{
    public class FileSystemObjectRemover : ITemporaryObjectRemover
    {
        public bool RemoveObject(TemporaryObjectTypeEnum temporaryObjectType, string path, ILogger? logger)
        {
            bool result = false;
            try
            {
                // BackupFile has no case here, so it returns false and leaves the object to any
                // other remover.
                switch (temporaryObjectType)
                {
                    case TemporaryObjectTypeEnum.File:
                        {
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                                result = true;
                            }
                            break;
                        }
                    case TemporaryObjectTypeEnum.Directory:
                        {
                            if (Directory.Exists(path))
                            {
                                // The true argument deletes the directory together with everything
                                // inside it.
                                Directory.Delete(path, true);
                                result = true;
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // A failed delete is logged as a warning and reported as false instead of
                // throwing.
                logger?.LogWarning(e, "{remover}. Failed to delete temporary object of the \"{objectType}\" type. Path: \"{path}\".", nameof(FileSystemObjectRemover), temporaryObjectType, path);
            }

            return result;
        }
    }
}
