using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.JobRunTracer;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.MySql;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Ssh.Common;

namespace SqlBakCli.Tests;

/// <summary>
/// The MySQL source handler on the MariaDB server of tests/services.
/// </summary>
[Collection(nameof(Cli))]
public class MySqlSourceTests
{
	private class Settings : IMySqlSettings
	{
		public string MySqlBinFolder => null!;
		public MySqlConnectionAuthEnum? AuthMethod => null;
		public string? LoginPath => null;
		public string Host => "127.0.0.1";
		public int? Port { get; } = int.Parse(File.ReadAllText("/tmp/sqlbak-cli-services/mariadb.port").Trim());
		public string UserName => "sqlbak";
		public string UserPassword => "sqlbak$test";
		public int? ConnectTimeout => 10;
		public int? CommandTimeout => null;
		public int? MaxPacketSize => null;
		public SshTunnelSettings? SshTunnelSettings => null;
	}

	private readonly string _folder = Directory.CreateTempSubdirectory("sqlbak-cli-mysql-").FullName;

	private MySqlObjectsHandler CreateHandler(IServiceProvider? services = null) =>
		new(services ?? new ServiceCollection().BuildServiceProvider(), new Settings(), _folder);

	internal static string Sql(string sql)
	{
		var settings = new Settings();
		var startInfo = new ProcessStartInfo("mysql", ["--no-defaults", "-h", settings.Host, "-P", $"{settings.Port}", "-u", settings.UserName, "-N", "-e", sql])
		{
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			Environment = { ["MYSQL_PWD"] = settings.UserPassword },
		};
		using var process = Process.Start(startInfo)!;
		var output = process.StandardOutput.ReadToEnd();
		var error = process.StandardError.ReadToEnd();
		process.WaitForExit();
		return process.ExitCode == 0 ? output.Trim() : throw new InvalidOperationException(error);
	}

	internal static string Rows(string database) => Sql($"SELECT GROUP_CONCAT(name ORDER BY name) FROM `{database}`.items");

	internal static string CreateDatabase(string rows)
	{
		var name = $"src_{Guid.NewGuid():N}"[..16];
		Sql($"CREATE DATABASE {name}; CREATE TABLE {name}.items(name varchar(20)); INSERT INTO {name}.items VALUES {rows};");
		return name;
	}

	private async Task<SourceObjectBackup> BackupAsync(MySqlObjectsHandler handler, string database, BackupTypeEnum backupType = BackupTypeEnum.MySql_Dump,
		IBackupJobRunTracer? tracer = null, IBackupJobRunTraceInfo? jobRun = null, IBackupTraceInfo? trace = null)
	{
		var backupParams = new MySqlDatabaseBackupParams(new CommonSourceObject(database), backupType) { BackupFolder = _folder };
		var context = new ObjectBackupContext
		{
			SourceId = "my1",
			JobId = jobRun?.JobId,
			JobRunTraceInfo = jobRun,
			ScheduledBackupKinds = tracer is null ? null : [BackupKindEnum.Full],
			SourceObjectsForBackup = [],
			PathResolver = new PathResolver(),
			NotifyBackupStartedAsync = async (args, ct) =>
			{
				if (tracer is not null) await tracer.TraceBackupStartedAsync(trace!, args.BackupType, args.BackupSpecificInfo!, DateTime.UtcNow, ct);
				return ObjectBackupFileInfo.BuildObjectBackupName(args.ObjectName, args.SourceId, args.BackupType, args.BackupAt);
			},
			NotifyBackupSpecificInfoAsync = (args, ct) => tracer?.TraceBackupSpecificInfoAsync(trace!, args.BackupSpecificInfo!, ct) ?? Task.CompletedTask,
		};
		return await handler.BackupObjectAsync(backupParams, context);
	}

	private static Task RestoreAsync(MySqlObjectsHandler handler, string source, string target, bool verifyOnly, params SourceObjectBackup[] backups) =>
		handler.RestoreObjectAsync(
			new MySqlDatabaseRestoreParams(source, target,
				backups.Select(x => new SourceObjectBackup<IDownloadTraceInfo>(x.SourceObject, x.BackupType, x.BackupAt, x.BackupFiles, null!))) { VerifyOnly = verifyOnly },
			new ObjectRestoreContext { SourceId = "my1", PathResolver = new PathResolver() });

	[Fact]
	public async Task BackupWritesOneDumpFilePerDatabase()
	{
		var handler = CreateHandler();
		var databases = new[] { CreateDatabase("('a1')"), CreateDatabase("('b1'), ('b2')") };

		foreach (var database in databases)
		{
			var backup = await BackupAsync(handler, database);
			var expectedName = ObjectBackupFileInfo.BuildObjectBackupName(database, "my1", BackupTypeEnum.MySql_Dump, backup.BackupAt) + ".sql";
			Assert.Equal(Path.Combine(_folder, expectedName), Assert.Single(backup.BackupFiles));
			Assert.Contains($"USE `{database}`;", File.ReadAllText(Path.Combine(_folder, expectedName)));
		}
		Assert.Equal(2, Directory.GetFiles(_folder, "*.sql").Length);
	}

	[Fact]
	public async Task RestoreUnderNewNameLeavesTheSourceAndVerifyOnlyChangesNothing()
	{
		var handler = CreateHandler();
		var source = CreateDatabase("('one'), ('two')");
		var backup = await BackupAsync(handler, source);
		Sql($"INSERT INTO {source}.items VALUES ('after backup')");
		var target = "Restored_" + source;

		await RestoreAsync(handler, source, target, false, backup);
		await RestoreAsync(handler, source, target + "_v", true, backup);

		Assert.Equal("one,two", Rows(target));
		Assert.Equal("after backup,one,two", Rows(source));
		Assert.Equal("0", Sql($"SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '{target}_v'"));
	}

	[Fact]
	public async Task BackupOfMissingDatabaseFails()
	{
		var exception = await Assert.ThrowsAsync<SourceObjectNotFoundException>(() => BackupAsync(CreateHandler(), "no_such_database"));

		Assert.Contains("\"no_such_database\"", exception.Message);
		Assert.Empty(Directory.GetFiles(_folder));
	}

	[Fact]
	public async Task ScriptRunsAndAFailingStatementAfterAGoodOneThrows()
	{
		var database = CreateDatabase("('x')");
		var handler = CreateHandler();

		var result = await handler.ExecuteScriptAsync(new SourceScript($"UPDATE {database}.items SET name = 'changed';", 30), new ScriptExecuteContext());
		var exception = await Assert.ThrowsAsync<SourceUnexpectedException>(() => handler.ExecuteScriptAsync(
			new SourceScript($"UPDATE {database}.items SET name = 'again';{Environment.NewLine}SELECT * FROM {database}.no_such_table;", 30), new ScriptExecuteContext()));

		Assert.Equal(SourceScriptExecuteResultEnum.Success, result);
		Assert.Equal("again", Rows(database));
		Assert.Contains("no_such_table", exception.InnerException!.Message);
	}

	[Fact]
	public async Task IncrementalAfterFullBringsTheLaterRowsIntoARestore()
	{
		_ = Cli.Home;
		using var services = (await SqlBakCliApp.LoadFromJsonFileAsync()).ConfigureServices(new ServiceCollection()).BuildServiceProvider();
		var handler = CreateHandler(services);
		var tracer = services.GetRequiredService<IJobRunTracerFactory>().CreateBackupJobRunTracer();
		var source = CreateDatabase("('full')");

		// A job run as the backup job makes it: traced, and its results kept for the next run.
		async Task<SourceObjectBackup> RunAsync(BackupTypeEnum backupType)
		{
			var jobRun = await tracer.TraceBackupJobRunStartedAsync("job1", Guid.NewGuid().ToString(), DateTime.UtcNow, JobStartModeEnum.FromCommandLine);
			var trace = await tracer.TraceBackupOperationStartedAsync(jobRun, "my1", source, backupType, DateTime.UtcNow);
			var backup = await BackupAsync(handler, source, backupType, tracer, jobRun, trace);
			await tracer.TraceBackupFinishedAsync(trace, 1, backup.BackupFiles.Count(), DateTime.UtcNow, true);
			await tracer.TraceUploadFinishedAsync(await tracer.TraceUploadStartedAsync(trace, "folder1", new StorageLocationInfo(), "/", DateTime.UtcNow), DateTime.UtcNow, true);
			await tracer.TraceBackupOperationFinishedAsync(trace, DateTime.UtcNow, true);
			await services.GetRequiredService<BackupStatistics>().SaveAsync(jobRun);
			return backup;
		}

		var full = await RunAsync(BackupTypeEnum.MySql_Dump);
		Sql($"INSERT INTO {source}.items VALUES ('incremental')");
		var incremental = await RunAsync(BackupTypeEnum.MySQL_BinaryLog);
		Sql($"INSERT INTO {source}.items VALUES ('later')");
		await RestoreAsync(handler, source, "Restored_" + source, false, full, incremental);

		Assert.NotEmpty(incremental.BackupFiles);
		Assert.Equal("full,incremental", Rows("Restored_" + source));
		Assert.Equal("full,incremental,later", Rows(source));
	}
}
