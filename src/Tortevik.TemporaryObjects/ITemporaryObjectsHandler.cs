/*
 * A scope of registrations: register adds a reference, unregister drops it, release drops it and
 * may delete, disposal releases the rest.
 */
namespace Tortevik.TemporaryObjects
{
    public interface ITemporaryObjectsHandler : IDisposable
    {
        ITemporaryObjectsHandler BeginScope();

        void RegisterObject(TemporaryObjectTypeEnum temporaryObjectType, string path);

        void UnregisterObject(TemporaryObjectTypeEnum temporaryObjectType, string path);

        void ReleaseObject(TemporaryObjectTypeEnum temporaryObjectType, string path);
    }
}
