/*
 * Shared per-type-and-path reference counts; a decrement to zero can trigger deletion.
 */
namespace Tortevik.TemporaryObjects
{
    public interface ITemporaryObjectsHandlerContext
    {
        void IncObjectCounter(ITemporaryObject temporaryObject);

        void DecObjectCounter(ITemporaryObject temporaryObject, bool deleteObjectIfCounterIsZero);
    }
}
