/*
 * Deserializes job JSON through the polymorphic AbstractJobSettingsDc with JsonHelper's options.
 * Validate then runs from the root path $, and FromDc turns valid data into the interface each job
 * kind exposes. Errors flattens validation results into path: message strings so whole error lists
 * can be compared. The first three tests trace backup, restore and maintenance files field by
 * field, including defaults and normalised values. The last test checks validation messages and
 * the JSON exception for an unknown storage type.
 */
using System.Text.Json;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.EventHandler;
using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Job.Notification.Settings;
using Tortevik.SqlBak3.App.Job.Source.Settings.MsSql;
using Tortevik.SqlBak3.App.Job.Source.Settings.PgSql;
using Tortevik.SqlBak3.App.Job.Storage.Settings.Folder;
using Tortevik.SqlBak3.App.SqlBakCli.DC;
using Tortevik.SqlBak3.App.SqlBakCli.Factory;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Maintenance;

namespace SqlBakCli.Tests;

/// <summary>
/// Job files: read, validated and turned into the settings that the job engine runs.
/// </summary>
public class JobSettingsTests
{
	/// <summary>
	/// The type fields choose the concrete classes, and an unknown type value throws while
	/// deserializing.
	/// </summary>
	private static AbstractJobSettingsDc Read(string json) =>
		JsonSerializer.Deserialize<AbstractJobSettingsDc>(json, JsonHelper.JsonSerializerOptions)!;

	/// <summary>
	/// Validate takes the path of the object it checks and builds nested paths from it, e.g.
	/// $.sources[0].database_types[0].
	/// </summary>
	private static string[] Errors(AbstractJobSettingsDc dc) => dc.Validate("$").Select(p => $"{p.Path}: {p.ErrorMessage}").ToArray();

	[Fact]
	public void BackupJobFileBecomesBackupJobSettings()
	{
		// The file uses both forms of a database entry, a bare name and an object with name, and a
		// keep setting with no days.
		var dc = Read("""
			{ "type": "backup", "id": "nightly-1", "name": "Nightly", "temp_folder": "/tmp/w",
			  "sources": [ { "type": "pgsql", "id": "pg1", "host": "127.0.0.1", "port": 5433, "user_name": "postgres",
			    "connected_database": "postgres", "encoding": "utf-8", "databases": [ "sales", { "name": "hr" } ],
			    "before_database_backup": [ { "type": "shell_script", "text": "echo hi" } ] } ],
			  "storages": [ { "type": "folder", "path": "/backups",
			    "keep_settings": [ { "backup_kind": "full", "days": 7 }, { "backup_kind": "incremental" } ] } ],
			  "compression": { "is_enabled": true, "password": "secret" },
			  "failure_notification": { "mail_addresses": [ "ops@example.com" ], "threshold": 2 } }
			""");
		Assert.Empty(Errors(dc));

		var settings = Assert.IsAssignableFrom<IBackupJobSettings>(dc.FromDc());
		Assert.Equal(("nightly-1", "Nightly", "/tmp/w"), (settings.JobId, settings.JobName, settings.WorkingFolder));
		var source = Assert.IsType<BackupJobPgSqlSettings>(Assert.Single(settings.Sources));
		// The encoding written as utf-8 comes out normalised as UTF8.
		Assert.Equal(("pg1", "127.0.0.1", 5433, "postgres", "UTF8"),
			(source.SourceId, source.CommonSettings.Host, source.CommonSettings.Port, source.CommonSettings.ConnectedDatabase, source.CommonSettings.Encoding));
		// Both database forms give one object each, in file order.
		Assert.Equal(["sales", "hr"], source.GetObjects().Select(p => p.Name));
		Assert.Equal("echo hi", Assert.IsType<ShellScriptBeforeBackupStartedEventHandlerSettings>(Assert.Single(source.BeforeBackupStartedEventHandlers)).Text);
		var storage = Assert.IsType<BackupJobFolderSettings>(Assert.Single(settings.Storages));
		Assert.Equal("/backups", storage.CommonSettings.Path);
		Assert.Equal(TimeSpan.FromDays(7), storage.KeepSettings![BackupKindEnum.Full].Duration);
		// A keep setting without days keeps backups without limit: Duration is TimeSpan.MaxValue.
		// days 7 gives TimeSpan.FromDays(7).
		Assert.Equal(TimeSpan.MaxValue, storage.KeepSettings[BackupKindEnum.Incremental].Duration);
		Assert.Equal((true, "secret"), (settings.CompressionSettings.IsEnabled, settings.CompressionSettings.Password));
		var failure = Assert.IsType<BackupJobRunFailedNotificationSettings>(settings.FailureNotification);
		Assert.Equal(2, failure.Threshold);
		Assert.Equal("ops@example.com", Assert.IsType<JobEmailNotificationChannelSettings>(Assert.Single(failure.Channels)).MailAddresses.Single().Address);
	}

	[Fact]
	public void RestoreJobFileBecomesRestoreJobSettings()
	{
		// Neither source has an id, and the MS SQL source sets no close_connections; the asserts
		// below show the defaults used.
		var dc = Read("""
			{ "type": "restore",
			  "sources": [ { "type": "pgsql", "backups_source_id": "pg1", "user_name": "postgres",
			    "databases": [ { "source_name": "sales", "target_name": "sales_copy" } ] },
			    { "type": "mssql", "user_name": "sa", "databases": [ { "source_name": "shop", "target_name": "shop_copy" } ] } ],
			  "storages": [ { "type": "folder", "path": "/backups" } ],
			  "decompression": { "password": "secret" } }
			""");
		Assert.Empty(Errors(dc));

		var settings = Assert.IsAssignableFrom<IRestoreJobSettings>(dc.FromDc());
		var source = Assert.IsType<RestoreJobPgSqlSettings>(settings.Sources.First());
		// CloseConnections is true although the file does not set it.
		Assert.True(Assert.IsType<RestoreJobMsSqlSettings>(settings.Sources.Last()).CloseConnections);
		// backups_source_id is copied unchanged. SourceId, absent from the file, becomes PgSql.
		Assert.Equal(("pg1", "PgSql"), (source.BackupsSourceId, source.SourceId));
		var restore = Assert.Single(source.GetObjects());
		Assert.Equal(("sales", "sales_copy"), (restore.SourceName, restore.TargetName));
		Assert.Equal("/backups", Assert.IsType<RestoreJobFolderSettings>(Assert.Single(settings.Storages)).CommonSettings.Path);
		Assert.Equal("secret", settings.DecompressionSettings.Password);
	}

	[Fact]
	public void MaintenanceJobFileBecomesMaintenanceJobSettings()
	{
		var dc = Read("""
			{ "type": "maintenance",
			  "sources": [ { "type": "pgsql", "user_name": "postgres", "maintenance_handlers": [
			    { "type": "source_script", "text": "VACUUM;", "timeout": 60, "continue_on_error": true } ] } ] }
			""");
		Assert.Empty(Errors(dc));

		var settings = Assert.IsAssignableFrom<IMaintenanceJobSettings>(dc.FromDc());
		var handler = Assert.IsType<SourceScriptMaintenanceHandlerSettings>(Assert.Single(Assert.Single(settings.Sources).MaintenanceHandlers));
		// The handler type follows from source_script, and timeout 60 and continue_on_error true
		// carry over unchanged.
		Assert.Equal((MaintenanceHandlerTypeEnum.SourceScript, "VACUUM;", 60, true), (handler.MaintenanceHandlerType, handler.Text, handler.Timeout, handler.ContinueOnError));
	}

	[Fact]
	public void InvalidJobFileGivesPathsAndMessages()
	{
		// Four separate faults in one file: an id with an underscore, a database type for another
		// engine, a folder storage without path, and full listed twice in keep_settings.
		var dc = Read("""
			{ "id": "bad_id", "sources": [ { "type": "pgsql", "user_name": "postgres", "database_types": [ "mssql_system" ] } ],
			  "storages": [ { "type": "folder", "keep_settings": [ { "backup_kind": "full" }, { "backup_kind": "full", "days": 1 } ] } ] }
			""");

		// Validation reports every error, in document order, rather than stopping at the first. A
		// keep setting without days is valid on its own; only the duplicate backup kind is an
		// error.
		Assert.Equal([
			"$.id: Invalid value \"bad_id\". Valid values: up to 26 Latin letters, digits and hyphens.",
			"$.sources[0].database_types[0]: Invalid value \"mssql_system\". Valid values: pgsql_system, pgsql_custom.",
			"$.storages[0].path: A required value is not specified.",
			"$.storages[0].keep_settings: Keep settings for \"Full backup\" are specified more than once.",
		], Errors(dc));

		// An unknown storage type fails during deserialization, before validation. The
		// JsonException carries the path of that storage, and its inner exception names the type.
		var error = Assert.Throws<JsonException>(() => Read("""{ "sources": [], "storages": [ { "type": "dropbox", "path": "/x" } ] }"""));
		Assert.Equal("$.storages[0]", error.Path);
		Assert.Contains("\"dropbox\"", error.InnerException!.Message);
	}
}
