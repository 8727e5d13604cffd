using Tortevik.SqlBak3.App.Job.Common.EventHandler;
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Common.BackupJob;

public interface IBackupJobSourceSettings : IJobSourceSettings
{
    /// <summary>
    /// The objects (databases) named in the job.
    /// </summary>
    IEnumerable<IObjectBackupSettings> GetObjects();

    /// <summary>
    /// The object types whose objects are all backed up; null when only the named objects are.
    /// </summary>
    IEnumerable<SourceObjectTypeEnum> ObjectTypes { get; }

    IEnumerable<IObjectFilter> ExcludeFilters { get; }

    string BackupFolder { get; }

    IEnumerable<IBeforeBackupStartedEventHandlerSettings> BeforeBackupStartedEventHandlers { get; }

    IEnumerable<IAfterBackupFinishedEventHandlerSettings> AfterBackupFinishedEventHandlers { get; }

    IEnumerable<IAfterUploadsFinishedEventHandlerSettings> AfterUploadsFinishedEventHandlers { get; }
}

public interface IObjectBackupSettings
{
    string Name { get; }
}

public interface IObjectFilter
{
    bool IsMatch(SourceObject sourceObject);
}

public interface IBeforeBackupStartedEventHandlerSettings : IEventHandlerSettings;

public interface IAfterBackupFinishedEventHandlerSettings : IEventHandlerSettings;

public interface IAfterUploadsFinishedEventHandlerSettings : IEventHandlerSettings;
