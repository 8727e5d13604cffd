/*
 * A removal strategy that returns true when it deleted the object, which ends the search.
 */
using Microsoft.Extensions.Logging;

namespace Tortevik.TemporaryObjects
{
    public interface ITemporaryObjectRemover
    {
        bool RemoveObject(TemporaryObjectTypeEnum temporaryObjectType, string path, ILogger? logger);
    }
}
