/*
 * Exposes a maintenance job run's trace together with the traces of its maintenance handlers.
 */
using Tortevik.SqlBak3.Common.Maintenance;

namespace Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;

public interface IMaintenanceJobRunTraceInfo : IJobRunTraceInfo
{
    IEnumerable<IMaintenanceHandlerTraceInfo> MaintenanceHandlers { get; }
}
