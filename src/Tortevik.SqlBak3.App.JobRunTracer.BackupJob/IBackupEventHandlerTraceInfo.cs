/*
 * Event-handler trace record tied to one backup operation rather than a run.
 */
using Tortevik.SqlBak3.App.JobRunTracer.EventHandler;

namespace Tortevik.SqlBak3.App.JobRunTracer.BackupJob;

public interface IBackupEventHandlerTraceInfo : IEventHandlerTraceInfo
{
    IBackupTraceInfo Backup { get; }
}
