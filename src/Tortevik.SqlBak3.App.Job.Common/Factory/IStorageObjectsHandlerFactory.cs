using Tortevik.SqlBak3.App.Job.Common.Storage;
using Tortevik.SqlBak3.App.Storage.Common;

namespace Tortevik.SqlBak3.App.Job.Common.Factory;

/// <summary>
/// Makes the storage handler of a job's storage.
/// </summary>
public interface IStorageObjectsHandlerFactory
{
    IStorageObjectsHandler CreateHandler(IJobStorageSettings storageSettings);
}
