/*
 * Declares one sealed settings class for each pairing of script kind and job-run event, so a
 * handler's class alone fixes both its EventHandlerType and its EventType. Shell-script variants
 * derive from AbstractEventHandlerSettings with ShellScript; source-script variants derive from
 * AbstractSourceScriptEventHandlerSettings, which adds a timeout. Each class also implements the
 * marker interface of its event, and that interface is the type of the lists that settings such as
 * AfterBackupFinishedEventHandlers hold.
 */
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Jobs;

namespace Tortevik.SqlBak3.App.Job.Common.EventHandler;

/// <summary>
/// Job-level events have shell-script variants only; this file has no source-script class for
/// AfterJobStarted or BeforeJobFinished.
/// </summary>
public sealed class ShellScriptAfterJobStartedEventHandlerSettings()
    : AbstractEventHandlerSettings(EventHandlerTypeEnum.ShellScript, JobRunEventTypeEnum.AfterJobStarted), IAfterJobStartedEventHandlerSettings;

public sealed class ShellScriptBeforeJobFinishedEventHandlerSettings()
    : AbstractEventHandlerSettings(EventHandlerTypeEnum.ShellScript, JobRunEventTypeEnum.BeforeJobFinished), IBeforeJobFinishedEventHandlerSettings;

/// <summary>
/// The three backup events (before backup started, after backup finished, after uploads finished)
/// each come in a shell-script and a source-script variant.
/// </summary>
public sealed class ShellScriptBeforeBackupStartedEventHandlerSettings()
    : AbstractEventHandlerSettings(EventHandlerTypeEnum.ShellScript, JobRunEventTypeEnum.BeforeBackupStarted), IBeforeBackupStartedEventHandlerSettings;

public sealed class SourceScriptBeforeBackupStartedEventHandlerSettings()
    : AbstractSourceScriptEventHandlerSettings(JobRunEventTypeEnum.BeforeBackupStarted), IBeforeBackupStartedEventHandlerSettings;

public sealed class ShellScriptAfterBackupFinishedEventHandlerSettings()
    : AbstractEventHandlerSettings(EventHandlerTypeEnum.ShellScript, JobRunEventTypeEnum.AfterBackupFinished), IAfterBackupFinishedEventHandlerSettings;

public sealed class SourceScriptAfterBackupFinishedEventHandlerSettings()
    : AbstractSourceScriptEventHandlerSettings(JobRunEventTypeEnum.AfterBackupFinished), IAfterBackupFinishedEventHandlerSettings;

public sealed class ShellScriptAfterUploadsFinishedEventHandlerSettings()
    : AbstractEventHandlerSettings(EventHandlerTypeEnum.ShellScript, JobRunEventTypeEnum.AfterUploadsFinished), IAfterUploadsFinishedEventHandlerSettings;

public sealed class SourceScriptAfterUploadsFinishedEventHandlerSettings()
    : AbstractSourceScriptEventHandlerSettings(JobRunEventTypeEnum.AfterUploadsFinished), IAfterUploadsFinishedEventHandlerSettings;

/// <summary>
/// The restore events follow the same pattern and implement the interfaces that the restore source
/// settings list.
/// </summary>
public sealed class ShellScriptBeforeRestoreStartedEventHandlerSettings()
    : AbstractEventHandlerSettings(EventHandlerTypeEnum.ShellScript, JobRunEventTypeEnum.BeforeRestoreStarted), IBeforeRestoreStartedEventHandlerSettings;

public sealed class SourceScriptBeforeRestoreStartedEventHandlerSettings()
    : AbstractSourceScriptEventHandlerSettings(JobRunEventTypeEnum.BeforeRestoreStarted), IBeforeRestoreStartedEventHandlerSettings;

public sealed class ShellScriptAfterRestoreFinishedEventHandlerSettings()
    : AbstractEventHandlerSettings(EventHandlerTypeEnum.ShellScript, JobRunEventTypeEnum.AfterRestoreFinished), IAfterRestoreFinishedEventHandlerSettings;

public sealed class SourceScriptAfterRestoreFinishedEventHandlerSettings()
    : AbstractSourceScriptEventHandlerSettings(JobRunEventTypeEnum.AfterRestoreFinished), IAfterRestoreFinishedEventHandlerSettings;
