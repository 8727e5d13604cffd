/*
 * Builds the CLI's dependency-injection container from SqlBakCliApp's settings and tests the
 * job-run services it registers directly, not through the command line. ConsoleOutputAsync
 * captures what the logger writes to the console. The tests cover level filtering and message
 * templates, and progress-bar records. They check how failed uploads and unfinished downloads
 * decide backup, restore and job-run success. They also check deletion of files registered in
 * nested temporary-object scopes.
 */
using Microsoft.Extensions.DependencyInjection;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.JobRunTracer;
using Tortevik.SqlBak3.App.JobRunTracer.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.TemporaryObjects;

namespace SqlBakCli.Tests;

/// <summary>
/// The job-run log, tracer and temporary objects, resolved from the program's own services.
/// </summary>
[Collection(nameof(Cli))]
public class JobRunBaseTests
{
	private static ServiceProvider Services()
	{
		// Cli.Home is read only for its effect, before the app settings are loaded; the value is
		// discarded.
		_ = Cli.Home;
		// Loads the app settings synchronously and builds a new provider for each test. Callers
		// dispose it with using.
		return SqlBakCliApp.LoadFromJsonFileAsync().GetAwaiter().GetResult().ConfigureServices(new ServiceCollection()).BuildServiceProvider();
	}

	private static async Task<string> ConsoleOutputAsync(Func<Task> action)
	{
		var stdout = Console.Out;
		using var writer = new StringWriter();
		// Console output is process-wide. It is swapped for a StringWriter and restored in
		// finally, so a failing action cannot leave it redirected.
		Console.SetOut(writer);
		try
		{
			await action();
		}
		finally
		{
			Console.SetOut(stdout);
		}
		return writer.ToString();
	}

	[Fact]
	public async Task LoggerDropsRecordsBelowItsLevelAndPrintsTheOthersFromTheirTemplates()
	{
		using var services = Services();
		var factory = services.GetRequiredService<IJobRunLoggerFactory>();
		// With the minimum at Warning, the Info record below is neither printed nor kept in the
		// log records.
		factory.MinimumLogLevel = JobRunLogLevelEnum.Warning;
		var logger = factory.CreateJobRunLogger("run");

		var output = await ConsoleOutputAsync(async () =>
		{
			await logger.WriteAsync(JobRunLogLevelEnum.Info, "BackupMediaSizeI1", ("file-size", "10"), CancellationToken.None);
			// Enum values go through ToEnumDisplayNameParameterValue, so the text shows PostgreSQL
			// dump and Database. bak-phase passes a resource key, which prints as [Backup phase is
			// processing.....].
			await logger.WriteAsync(JobRunLogLevelEnum.Error, "ObjectBackupI4", ("obj-name", "shop"),
				("bak-type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(BackupTypeEnum.PgSQL_Dump)),
				("obj-kind", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(SourceObjectKindEnum.Database)),
				("bak-phase", "R_BackupPhaseProcessingDots"), CancellationToken.None);
		});

		Assert.DoesNotContain("Backup size", output);
		Assert.Contains("Error   [shop]: starting backup of 'PostgreSQL dump' object of 'Database' database...", output);
		Assert.Contains("[Backup phase is processing.....]", output);
		// Only records at or above the minimum are stored, so the single record is the error, with
		// its message id.
		Assert.Equal("ObjectBackupI4", Assert.Single(logger.GetLogRecords()).MessageId);
	}

	[Fact]
	public async Task ProgressBarRewritesItsRecord()
	{
		using var services = Services();
		// The minimum level is given when the logger is created instead of through the factory
		// property.
		var logger = services.GetRequiredService<IJobRunLoggerFactory>().CreateJobRunLogger("run", JobRunLogLevelEnum.Info);

		var output = await ConsoleOutputAsync(async () =>
		{
			// The bar prints both values 0 and 5 but keeps one log record. That record's file-size
			// parameter ends as i:5, for the last value.
			using var progressBar = await logger.WriteProgressBarAsync(JobRunLogLevelEnum.Info, "BackupMediaSizeI1", "file-size", 0);
			await progressBar.SetValueAsync(5, CancellationToken.None);
		});

		Assert.Contains("Backup size: 0", output);
		Assert.Contains("Backup size: 5", output);
		Assert.Equal("i:5", Assert.Single(logger.GetLogRecords()).Parameters["file-size"]);
	}

	[Fact]
	public async Task BackupWithAFailedUploadIsNotSuccessful()
	{
		using var services = Services();
		var tracer = services.GetRequiredService<IJobRunTracerFactory>().CreateBackupJobRunTracer();
		var now = DateTime.UtcNow;
		var jobRun = await tracer.TraceBackupJobRunStartedAsync("job", "run", now, JobStartModeEnum.FromCommandLine);

		// Traces one backup operation in the required order. The steps are operation start, backup
		// start and finish, then one upload with one file for each of the two storages, then
		// operation finish. Only the file on the second storage can fail.
		async Task<IBackupTraceInfo> BackupAsync(string objectName, bool secondUploadSucceeds)
		{
			var backup = await tracer.TraceBackupOperationStartedAsync(jobRun, "source", objectName, BackupTypeEnum.PgSQL_Dump, now);
			await tracer.TraceBackupStartedAsync(backup, BackupTypeEnum.PgSQL_Dump, null!, now);
			await tracer.TraceBackupFinishedAsync(backup, 10, 1, now, true);
			foreach (var storageId in new[] { "first", "second" })
			{
				var upload = await tracer.TraceUploadStartedAsync(backup, storageId, new StorageLocationInfo(), "/", now);
				var file = await tracer.TraceUploadFileStartedAsync(upload, "shop.sql", 10, now);
				await tracer.TraceUploadFileFinishedAsync(file, null, now, storageId == "first" || secondUploadSucceeds);
				await tracer.TraceUploadFinishedAsync(upload, now);
			}
			await tracer.TraceBackupOperationFinishedAsync(backup, now, null);
			return backup;
		}

		// A failed file upload on one storage makes the shop backup unsuccessful, even though the
		// backup and the first upload succeeded. That single failure also fails the job run,
		// although blog succeeds.
		Assert.False((await BackupAsync("shop", false)).IsSuccess);
		Assert.True((await BackupAsync("blog", true)).IsSuccess);
		await tracer.TraceJobRunFinishedAsync(jobRun, now);
		Assert.False(jobRun.IsSuccess);
	}

	[Fact]
	public async Task RestoreIsSuccessfulOnlyWhenItsRestorePointsAre()
	{
		using var services = Services();
		var tracer = services.GetRequiredService<IJobRunTracerFactory>().CreateRestoreJobRunTracer();
		var now = DateTime.UtcNow;
		var jobRun = await tracer.TraceRestoreJobRunStartedAsync("job", "run", now, JobStartModeEnum.FromCommandLine);

		// The shop restore goes through every step: download with one file, one restore point,
		// restore finish and operation finish. Each step reports success.
		var restore = await tracer.TraceRestoreOperationStartedAsync(jobRun, "target", SourceObjectKindEnum.Database, "shop", "shop_copy", false, now);
		var download = await tracer.TraceDownloadStartedAsync(restore, BackupTypeEnum.PgSQL_Dump, now, "storage", new StorageLocationInfo(), "/", 10, 1, now);
		await tracer.TraceDownloadFileFinishedAsync(await tracer.TraceDownloadFileStartedAsync(download, "shop.sql", "id", 10, now), now, true);
		await tracer.TraceDownloadFinishedAsync(download, now, null);
		await tracer.TraceRestorePointFinishedAsync(await tracer.TraceRestorePointStartedAsync(download, now), now, true);
		await tracer.TraceRestoreFinishedAsync(restore);
		await tracer.TraceRestoreOperationFinishedAsync(restore, now);
		// The blog restore stops after its download starts and has no finish calls. It counts as
		// neither successful nor restored, and on its own it makes the job run unsuccessful.
		var unfinished = await tracer.TraceRestoreOperationStartedAsync(jobRun, "target", SourceObjectKindEnum.Database, "blog", "blog", false, now);
		await tracer.TraceDownloadStartedAsync(unfinished, BackupTypeEnum.PgSQL_Dump, now, "storage", new StorageLocationInfo(), "/", 10, 1, now);

		await tracer.TraceJobRunFinishedAsync(jobRun, now, false);

		Assert.True(restore.IsSuccess);
		Assert.False(unfinished.IsSuccess);
		Assert.False(unfinished.IsRestoreSuccess);
		Assert.False(jobRun.IsSuccess);
	}

	[Fact]
	public void RegisteredFilesAreDeletedWhenTheLastScopeHoldingThemEnds()
	{
		using var services = Services();
		var handler = services.GetRequiredService<ITemporaryObjectsHandler>();
		var folder = Directory.CreateTempSubdirectory().FullName;
		var (file, kept) = (Path.Combine(folder, "shop.sql"), Path.Combine(folder, "blog.sql"));
		File.WriteAllText(file, "x");
		File.WriteAllText(kept, "x");

		// file is registered in both scopes and must survive the end of inner while outer still
		// holds it. kept is registered and then unregistered in inner, so no scope deletes it.
		using (var outer = handler.BeginScope())
		{
			outer.RegisterFile(file);
			using (var inner = handler.BeginScope())
			{
				inner.RegisterFile(file);
				inner.RegisterFile(kept);
				inner.UnregisterFile(kept);
			}
			Assert.True(File.Exists(file));
		}

		Assert.False(File.Exists(file));
		Assert.True(File.Exists(kept));
		// The temporary folder is removed by hand, since kept was never deleted by the scopes.
		Directory.Delete(folder, true);
	}
}
