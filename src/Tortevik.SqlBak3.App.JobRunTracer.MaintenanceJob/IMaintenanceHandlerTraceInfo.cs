/*
 * Read view of one maintenance handler's trace, linked to its maintenance job run and identified
 * by source id and handler type.
 */
using Tortevik.SqlBak3.Common.Maintenance;
using System;

namespace Tortevik.SqlBak3.App.JobRunTracer.MaintenanceJob;

public interface IMaintenanceHandlerTraceInfo : ITraceInfo
{
    IMaintenanceJobRunTraceInfo JobRun { get; }

    String SourceId { get; }

    MaintenanceHandlerTypeEnum MaintenanceHandlerType { get; }
}
