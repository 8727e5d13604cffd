/*
 * Holds the app's settings and registers them, with the job services, in one container. The app
 * object is registered under its own type and three interfaces, and the job runners are keyed by
 * job type for the run command to resolve. The statistics and failed-runs files sit beside the app
 * settings file. File logging writes to the folder that InitLogFolder resolves with the same
 * expression.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Runner;
using Tortevik.SqlBak3.App.Job.Source.Factory;
using Tortevik.SqlBak3.App.Job.Storage.Factory;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.Logging;
using Tortevik.SqlBak3.App.Notification;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Email;
using Tortevik.SqlBak3.App.Notification.Slack;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.Source.MsSql;
using Tortevik.SqlBak3.App.Source.MySql;
using Tortevik.SqlBak3.App.Source.PgSql;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.SqlBak3.Common.Resources.Job;
using Tortevik.Ssh.Common;
using Tortevik.Utils;
using Tortevik.Utils.Security;

namespace Tortevik.SqlBak3.App.SqlBakCli.Common;

internal partial class SqlBakCliApp
{
	/// <summary>
	/// Its folder holds backup-statistics.json and failed-job-runs.json.
	/// </summary>
	public string AppSettingsFilePath { get; }

	public string AgentName { get; init; }

	public ISqlBakAppUrlBuilder UrlBuilder { get; }

	public string? TempFolderPath { get; init; }

	public ILoggingSettings LoggingSettings { get; init; }

	public IWebProxySettings DefaultWebProxySettings { get; init; }

	public IFtpProxySettings DefaultFtpProxySettings { get; init; }

	public ISftpProxySettings DefaultSftpProxySettings { get; init; }

	public ISmtpSettings? DefaultSmtpSettings { get; init; }

	public IMsSqlAppSettings MsSqlSettings { get; init; }

	public IMySqlAppSettings MySqlSettings { get; init; }

	public IPgSqlAppSettings PgSqlSettings { get; init; }

	/// <summary>
	/// Falls back through NotNullOrWhiteSpace to the default working folder when no temp folder is
	/// set.
	/// </summary>
	public string GetTempFolderPath() => TempFolderPath.NotNullOrWhiteSpace(this.GetDefaultWorkingFolder())!;

	/// <summary>
	/// Registers the app, its settings, the logger, the notification services and the job-run services (log, tracer,
	/// temporary objects, the source, storage and archive handler factories, the job runners) that the commands resolve.
	/// </summary>
	public IServiceCollection ConfigureServices(IServiceCollection services)
	{
		// The job runners are transient, so each resolution builds a new runner. IBackupStatistics
		// forwards to the BackupStatistics singleton, so both give one shared instance.
		// AppSettingsFilePath must have a parent folder: for a bare root path
		// Path.GetDirectoryName returns null and Path.Combine throws.
		services
			.AddSingleton(this)
			.AddSingleton<ISqlBakCliApp>(this)
			.AddSingleton<ISqlBakApp>(this)
			.AddSingleton<ISqlBakAppInfo>(this)
			.AddSingleton(LoggingSettings)
			.AddSingleton(DefaultWebProxySettings)
			.AddSingleton(DefaultFtpProxySettings)
			.AddSingleton(DefaultSftpProxySettings)
			.AddSingleton(MsSqlSettings)
			.AddSingleton(MySqlSettings)
			.AddSingleton(PgSqlSettings)
			.AddSingleton<ISshTunnelManager, SshTunnelManager>()
			.AddSingleton<IStringProtector, StringProtector>()
			.ConfigureNotifications()
			.UseDefaultNotificationChannelFactory()
			.AddSingleton<IJobRunLogParameterValueFormatter, JobRunLogParameterValueFormatter>()
			.UseJobRunLogRecordIdGenerator(() => Guid.NewGuid().ToBase32String())
			.UseResourceBasedJobRunLogMessageTemplateProvider([JobRunLogStrings.ResourceManager])
			.UseDefaultJobRunLoggerFactory(CliDefs.CommonJobCommand.Defaults.JobRunLogLevel)
			.UseJobRunLogConsoleWriter()
			.UseDefaultJobRunTracerFactory()
			.UseDefaultTemporaryObjectsHandler()
			.UseDefaultArchiveHandleFactory()
			.AddSingleton<ISourceObjectsHandlerFactory, SourceObjectsHandlerFactory>()
			.AddSingleton<IStorageObjectsHandlerFactory, StorageObjectsHandlerFactory>()
			.ConfigureHttpClientFactory()
			.AddKeyedTransient<IJobRunner, BackupJobRunner>(JobTypeEnum.Backup)
			.AddKeyedTransient<IJobRunner, MaintenanceJobRunner>(JobTypeEnum.Maintenance)
			.AddKeyedTransient<IJobRunner, RestoreJobRunner>(JobTypeEnum.Restore)
			.UseMsSqlTemporaryObjectsRemover()
			.AddSingleton(new BackupStatistics(Path.Combine(Path.GetDirectoryName(AppSettingsFilePath)!, "backup-statistics.json")))
			.AddSingleton<IBackupStatistics>(sp => sp.GetRequiredService<BackupStatistics>())
			.AddSingleton(new FailedJobRuns(Path.Combine(Path.GetDirectoryName(AppSettingsFilePath)!, "failed-job-runs.json")))
			.AddLogging(builder => builder.AddAppFileLogging(LoggingSettings,
				GetPathResolver().ResolvePath(LoggingSettings.Folder.NotNullOrWhiteSpace(this.GetDefaultLogFolderPath())!), ProductFolderName));
		// Registered only when set, because AddSingleton rejects a null instance. Without SMTP
		// settings no ISmtpSettings service exists, and a required resolution of it fails.
		if (DefaultSmtpSettings != null)
		{
			services.AddSingleton(DefaultSmtpSettings);
		}
		return services;
	}
}
