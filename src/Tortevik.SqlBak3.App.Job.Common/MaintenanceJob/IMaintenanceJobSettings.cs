/*
 * Describes a maintenance job. Each of its sources carries a list of scripts to run on it: shell
 * scripts, or scripts the source itself runs, which also have a timeout. As with event handlers,
 * the concrete class fixes the script kind through the base constructor, and ContinueOnError and
 * Timeout take their defaults from MaintenanceDefaults. The two notification interfaces only mark
 * the maintenance variants of the shared success and failure settings.
 */
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.Common.Maintenance;

namespace Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;

public interface IMaintenanceJobSettings : IJobSettings
{
    IEnumerable<IMaintenanceJobSourceSettings> Sources { get; }
}

public interface IMaintenanceJobSourceSettings : IJobSourceSettings
{
    IEnumerable<IMaintenanceHandlerSettings> MaintenanceHandlers { get; }
}

/// <summary>
/// A script that a maintenance job runs on a source.
/// </summary>
public interface IMaintenanceHandlerSettings
{
    MaintenanceHandlerTypeEnum MaintenanceHandlerType { get; }

    bool ContinueOnError { get; }

    string Text { get; }
}

/// <summary>
/// Text is required at initialization, so a maintenance handler cannot be created without its
/// script.
/// </summary>
public abstract class AbstractMaintenanceHandlerSettings(MaintenanceHandlerTypeEnum maintenanceHandlerType) : IMaintenanceHandlerSettings
{
    public MaintenanceHandlerTypeEnum MaintenanceHandlerType { get; } = maintenanceHandlerType;

    public bool ContinueOnError { get; init; } = MaintenanceDefaults.MaintenanceHandlerDefaults.ContinueOnError;

    public required string Text { get; init; }
}

public sealed class ShellScriptMaintenanceHandlerSettings() : AbstractMaintenanceHandlerSettings(MaintenanceHandlerTypeEnum.ShellScript);

/// <summary>
/// A script that the source itself runs (e.g. SQL).
/// </summary>
public sealed class SourceScriptMaintenanceHandlerSettings() : AbstractMaintenanceHandlerSettings(MaintenanceHandlerTypeEnum.SourceScript)
{
    /// <summary>
    /// Seconds; 0 means no limit.
    /// </summary>
    public int Timeout { get; init; } = MaintenanceDefaults.MaintenanceHandlerDefaults.Timeout;
}

public interface IMaintenanceJobRunSuccessNotificationSettings : Notification.IJobRunSuccessNotificationSettings;

public interface IMaintenanceJobRunFailedNotificationSettings : Notification.IJobRunFailedNotificationSettings;
