/*
 * Describes a restore job and one run of it. Sources name the objects to restore and the source
 * whose backups are read. Storages say which backup kinds to take from each storage. The
 * decompression settings choose an archive engine, a password and engine-specific extras.
 */
using Tortevik.SqlBak3.App.Job.Common.EventHandler;
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.App.Job.Common.Storage;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.App.Job.Common.RestoreJob;

public interface IRestoreJobSettings : IJobSettings
{
    IEnumerable<IRestoreJobSourceSettings> Sources { get; }

    IEnumerable<IRestoreJobStorageSettings> Storages { get; }

    IRestoreJobDecompressionSettings DecompressionSettings { get; }
}

public interface IRestoreJobRunParams : IJobRunParams
{
    /// <summary>
    /// Only check that the backups can be restored.
    /// </summary>
    bool? VerifyOnly { get; }
}

/// <summary>
/// VerifyOnly stays null unless it is set at initialization; JobRunId is still required through
/// JobRunParams, and StartMode defaults to FromCommandLine.
/// </summary>
public class RestoreJobRunParams : JobRunParams, IRestoreJobRunParams
{
    public bool? VerifyOnly { get; init; }
}

/// <summary>
/// BackupsSourceId is kept apart from this source's own SourceId, so the backups read can belong to
/// a different source than the one restored to.
/// </summary>
public interface IRestoreJobSourceSettings : IJobSourceSettings
{
    IEnumerable<IObjectRestoreSettings> GetObjects();

    /// <summary>
    /// The id of the source whose backups are restored.
    /// </summary>
    string BackupsSourceId { get; }

    string RestoreFolder { get; }

    IEnumerable<IBeforeRestoreStartedEventHandlerSettings> BeforeRestoreStartedEventHandlers { get; }

    IEnumerable<IAfterRestoreFinishedEventHandlerSettings> AfterRestoreFinishedEventHandlers { get; }
}

public interface IObjectRestoreSettings
{
    string SourceName { get; }

    string TargetName { get; }
}

public interface IRestoreJobStorageSettings : IJobStorageSettings
{
    IEnumerable<BackupKindEnum> BackupKinds { get; }
}

public interface IRestoreJobDecompressionSettings
{
    ArchiveEngineEnum PreferredArchiveEngine { get; }

    string? Password { get; }

    IEnumerable<AbstractArchiveEngineDecompressionSettings> EngineSpecificDecompressionSettings { get; }
}

/// <summary>
/// Settings that only one archive engine reads.
/// </summary>
public abstract class AbstractArchiveEngineDecompressionSettings;

public interface IBeforeRestoreStartedEventHandlerSettings : IEventHandlerSettings;

public interface IAfterRestoreFinishedEventHandlerSettings : IEventHandlerSettings;

public interface IRestoreJobRunSuccessNotificationSettings : Notification.IJobRunSuccessNotificationSettings;

public interface IRestoreJobRunFailedNotificationSettings : Notification.IJobRunFailedNotificationSettings;
