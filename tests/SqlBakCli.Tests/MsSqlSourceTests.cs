/*
 * Checks the SQL Server source handler with no server running. The static script builders of
 * MsSqlObjectsHandler are called directly, and Text turns their parameterised T-SQL into literal
 * statements that can be compared whole. The restore test passes file lists through GetDbFileMoves
 * and hands the result to BuildRestoreScript. The chain test calls GetFullBackupReason with
 * hand-built backup descriptions. One test replaces the source factory in the service container
 * with the SourceRecorder proxy and runs a backup job, to read the context the runner hands the
 * source.
 */
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Source.Factory;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC;
using Tortevik.SqlBak3.App.SqlBakCli.Factory;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.MsSql;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Jobs;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MsSql;
using Tortevik.TemporaryObjects;

namespace SqlBakCli.Tests;

/// <summary>
/// The SQL Server source without a server (none runs here): the T-SQL it builds, its rules, and what it does before a server answers.
/// </summary>
[Collection(nameof(Cli))]
public class MsSqlSourceTests
{
	/// <summary>
	/// Only the data source, the integrated-security flag and the user name change between tests;
	/// the password, timeouts and encryption stay fixed.
	/// </summary>
	private record Settings(string DataSource, bool IsIntegratedSecurity = false, string? UserName = "sa") : IMsSqlSettings
	{
		public string? UserPassword => "secret";
		public bool TrustServerCertificate => true;
		public int ConnectTimeout => 2;
		public int CommandTimeout => 30;
		public MsSqlConnectionEncryptEnum ConnectionEncrypt => MsSqlConnectionEncryptEnum.Optional;
	}

	/// <summary>
	/// ActivatorUtilities passes settings to the constructor parameter whose type it matches and
	/// takes the other arguments from services, which is why an empty provider works in the tests
	/// that use one.
	/// </summary>
	private static MsSqlObjectsHandler CreateHandler(IServiceProvider services, Settings settings) =>
		ActivatorUtilities.CreateInstance<MsSqlObjectsHandler>(services, settings);

	/// <summary>
	/// Replaces each parameter name that is followed by a comma, a space or a semicolon with its
	/// value in single quotes. For example, a parameter N with value shop turns "N TO" into "'shop'
	/// TO". A name at the very end of the text, or followed by any other character, stays as it is.
	/// </summary>
	private static string Text(SourceScript script) =>
		script.Parameters.Aggregate(script.Text, (text, p) => text.Replace(p.Name + ",", $"'{p.Value}',").Replace(p.Name + " ", $"'{p.Value}' ").Replace(p.Name + ";", $"'{p.Value}';"));

	/// <summary>
	/// Database shop, folder /bak and base name shop_1 are fixed, so only the type, thread count,
	/// compression and checksum differ between the expected scripts. The description is always
	/// "{}".
	/// </summary>
	private static string BackupText(BackupTypeEnum backupType, int threads = 1, MsSqlServerSideCompressionEnum compression = default, bool checksum = false)
	{
		var backupParams = new MsSqlDatabaseBackupParams(new CommonSourceObject("shop"), backupType)
		{
			BackupFolder = "/bak", BackupThreadsCount = threads, ServerSideCompression = compression, EnableChecksum = checksum, BackupName = "SqlBak",
		};
		// The file list comes from the handler's own path builder, so the DISK list matches the
		// files the handler would write. Two threads give shop_1_1.bak and shop_1_2.bak, one
		// thread gives shop_1.bak, and log types use .trn.
		var files = MsSqlObjectsHandler.GetBackupFilePaths("/bak", "shop_1", backupType, threads);
		return Text(MsSqlObjectsHandler.BuildBackupScript("shop", backupType, backupParams, files, "{}"));
	}

	[Fact]
	public void BackupScriptsForFullDifferentialLogAndCopyOnly()
	{
		// Two threads give one DISK clause per file. Enabled compression and checksum come before
		// NAME and DESCRIPTION.
		Assert.Equal("BACKUP DATABASE 'shop' TO DISK = '/bak/shop_1_1.bak', DISK = '/bak/shop_1_2.bak' WITH COMPRESSION, CHECKSUM, NAME = 'SqlBak', DESCRIPTION = '{}';",
			BackupText(BackupTypeEnum.MSSQL_Full, 2, MsSqlServerSideCompressionEnum.Enabled, true));
		// With the default compression value, neither COMPRESSION nor NO_COMPRESSION appears.
		Assert.Equal("BACKUP DATABASE 'shop' TO DISK = '/bak/shop_1.bak' WITH DIFFERENTIAL, NAME = 'SqlBak', DESCRIPTION = '{}';",
			BackupText(BackupTypeEnum.MSSQL_Differential));
		// Disabled compression is written out as NO_COMPRESSION.
		Assert.Equal("BACKUP LOG 'shop' TO DISK = '/bak/shop_1.trn' WITH NO_COMPRESSION, NAME = 'SqlBak', DESCRIPTION = '{}';",
			BackupText(BackupTypeEnum.MSSQL_TransactionLog, compression: MsSqlServerSideCompressionEnum.Disabled));
		// The copy-only types keep BACKUP DATABASE or BACKUP LOG and only add COPY_ONLY.
		Assert.Equal("BACKUP DATABASE 'shop' TO DISK = '/bak/shop_1.bak' WITH COPY_ONLY, NAME = 'SqlBak', DESCRIPTION = '{}';",
			BackupText(BackupTypeEnum.MSSQL_Full_CopyOnly));
		Assert.Equal("BACKUP LOG 'shop' TO DISK = '/bak/shop_1.trn' WITH COPY_ONLY, NAME = 'SqlBak', DESCRIPTION = '{}';",
			BackupText(BackupTypeEnum.MSSQL_TransactionLog_CopyOnly));
	}

	[Fact]
	public void RestoreMovesFilesToTheJobsPathsOntoTheExistingTargetOrIntoTheServersFolders()
	{
		// Server state: shop owns /data/shop.mdf and /data/shop_log.ldf, and the existing
		// shop_copy has only its log file, /data/copy_log.ldf.
		var databases = new[]
		{
			new MsSqlDatabase("shop", [new("shop", "/data/shop.mdf"), new("shop_log", "/data/shop_log.ldf")]),
			new MsSqlDatabase("shop_copy", [new("shop_log", "/data/copy_log.ldf")]),
		};
		// In the expected scripts below, the FileType 0 file goes to the data directory and the
		// FileType 1 file to the log directory.
		MsSqlDatabaseFile[] backupFiles = [new("shop", "/data/shop.mdf") { FileType = 0 }, new("shop_log", "/data/shop_log.ldf") { FileType = 1 }];
		var paths = new MsSqlPaths { DefaultBackupDirectory = "/var/opt/mssql/backup", DefaultDataDirectory = "/var/opt/mssql/data", DefaultLogDirectory = "/var/opt/mssql/log" };

		// The job's move for SHOP also applies to logical name shop, so the case of the name does
		// not matter. shop_log has no job move, so it takes the existing target's file with that
		// logical name.
		var moves = MsSqlObjectsHandler.GetDbFileMoves(backupFiles, [new("SHOP", "/data/copy.mdf")], databases, "shop_copy", paths);
		// A new database with no job moves gets <default dir>/<target>_<logical name> plus the
		// original extension, for example /var/opt/mssql/data/shop_new_shop.mdf.
		var newName = MsSqlObjectsHandler.GetDbFileMoves(backupFiles, [], databases, "shop_new", paths);
		// The new database would write over /data/shop.mdf, which database shop is still using, so
		// the call throws; the message names that database.
		var busy = Assert.Throws<SourceUnexpectedException>(() => MsSqlObjectsHandler.GetDbFileMoves(backupFiles, [new("shop", "/data/shop.mdf")], databases, "shop_new", paths));

		// REPLACE appears only when the last argument is true. Each restore script here ends with
		// NORECOVERY.
		Assert.Equal("RESTORE DATABASE 'shop_copy' FROM DISK = '/r/a.bak' WITH MOVE 'shop' TO '/data/copy.mdf', MOVE 'shop_log' TO '/data/copy_log.ldf', REPLACE, NORECOVERY;",
			Text(MsSqlObjectsHandler.BuildRestoreScript("shop_copy", BackupTypeEnum.MSSQL_Full, ["/r/a.bak"], moves, true)));
		Assert.Equal("RESTORE DATABASE 'shop_new' FROM DISK = '/r/a.bak' WITH MOVE 'shop' TO '/var/opt/mssql/data/shop_new_shop.mdf', MOVE 'shop_log' TO '/var/opt/mssql/log/shop_new_shop_log.ldf', NORECOVERY;",
			Text(MsSqlObjectsHandler.BuildRestoreScript("shop_new", BackupTypeEnum.MSSQL_Full, ["/r/a.bak"], newName, false)));
		// The %mssql_backup_folder% placeholder becomes the server's default backup directory.
		Assert.Equal("/var/opt/mssql/backup/shop", MsSqlObjectsHandler.ResolvePath(new PathResolver(), "%mssql_backup_folder%/shop", paths));
		// A log restore with an empty move list has no MOVE clauses.
		Assert.Equal("RESTORE LOG 'shop_copy' FROM DISK = '/r/b.trn' WITH NORECOVERY;",
			Text(MsSqlObjectsHandler.BuildRestoreScript("shop_copy", BackupTypeEnum.MSSQL_TransactionLog, ["/r/b.trn"], [], false)));
		Assert.Equal("RESTORE VERIFYONLY FROM DISK = '/r/a.bak';", Text(MsSqlObjectsHandler.BuildVerifyScript(["/r/a.bak"], false)));
		Assert.Equal("Database shop_new file with logical name shop is used by other process (shop)", busy.Message);
	}

	[Fact]
	public void ChainGoesOnOnlyFromThisJobsOwnLastBackupSinceTheLastRestore()
	{
		// Builds a backup whose description records the job id and the last restore id, in the
		// format the handler writes.
		MsSqlDatabaseBackupInfo Backup(string name, string? jobId, int? restoreId) =>
			new() { BackupName = name, BackupDescription = new MsSqlDatabaseBackupDescription { JobId = jobId, LastRestoreId = restoreId }.ToString() };
		// The database's latest restore has id 7.
		var restore = new MsSqlDatabaseRestoreInfo { RestoreId = 7 };

		Assert.Equal("TakeFullBackupDueEmptyLastBackupI4", MsSqlObjectsHandler.GetFullBackupReason(null, null, "job", "SqlBak"));
		// A description in another format counts as another program's backup, even when the backup
		// name matches.
		Assert.Equal("TakeFullBackupDueOtherAppLastBackupI4", MsSqlObjectsHandler.GetFullBackupReason(new() { BackupName = "SqlBak", BackupDescription = "nightly" }, null, "job", "SqlBak"));
		// A different backup name counts the same way, even when the description holds this job's
		// id.
		Assert.Equal("TakeFullBackupDueOtherAppLastBackupI4", MsSqlObjectsHandler.GetFullBackupReason(Backup("Maintenance plan", "job", null), null, "job", "SqlBak"));
		// The job check comes after the other-program check. A backup by another job forces a full
		// backup even when it already records restore 7.
		Assert.Equal("TakeFullBackupDueOtherJobLastBackupI4", MsSqlObjectsHandler.GetFullBackupReason(Backup("SqlBak", "other", 7), restore, "job", "SqlBak"));
		// This job's own backup recorded no restore, so restore 7 happened after it and breaks the
		// chain.
		Assert.Equal("TakeFullBackupDueDatabaseRestoredI4", MsSqlObjectsHandler.GetFullBackupReason(Backup("SqlBak", "job", null), restore, "job", "SqlBak"));
		// Null means no full backup is needed: the backup is this job's own and already records
		// the latest restore.
		Assert.Null(MsSqlObjectsHandler.GetFullBackupReason(Backup("SqlBak", "job", 7), restore, "job", "SqlBak"));
	}

	/// <summary>
	/// Stands for the SQL Server source in the backup runner's services: hands the factory's calls on to the program's own
	/// factory and keeps the context that the runner gives the source's backup (no server answers here).
	/// </summary>
	public class SourceRecorder : DispatchProxy
	{
		/// <summary>
		/// Static because DispatchProxy.Create builds the instance itself and takes no constructor
		/// arguments. The test must set it before the job runs.
		/// </summary>
		internal static IServiceProvider Services = null!;
		/// <summary>
		/// Keeps the last ObjectBackupContext found in any call's arguments; a call without one
		/// leaves the stored value unchanged.
		/// </summary>
		internal static ObjectBackupContext? Context;

		/// <summary>
		/// The same class serves as the factory and as every handler it creates. CreateHandler
		/// returns a new proxy, BackupObjectAsync fails with a connection error so no server is
		/// contacted, and any other call runs on a new SourceObjectsHandlerFactory built from
		/// Services.
		/// </summary>
		protected override object? Invoke(MethodInfo? method, object?[]? args)
		{
			// The context is captured before dispatching, so it is kept even though the backup
			// call then fails.
			Context = args?.OfType<ObjectBackupContext>().FirstOrDefault() ?? Context;
			return method!.Name switch
			{
				nameof(ISourceObjectsHandlerFactory.CreateHandler) => Create<ISourceObjectsHandler, SourceRecorder>(),
				nameof(ISourceObjectsHandler.BackupObjectAsync) => Task.FromException<SourceObjectBackup>(new SourceConnectionException("No server here.")),
				_ => method.Invoke(new SourceObjectsHandlerFactory(Services), args),
			};
		}
	}

	[Fact]
	public async Task BackupRunnerLetsTheSourceTakeAFullWhereADifferentialWouldNotContinueTheChain()
	{
		// Cli.Home is read only for its side effect, before the app loads its JSON settings.
		_ = Cli.Home;
		// The proxy is registered after the app's own services, so resolving a single
		// ISourceObjectsHandlerFactory returns the proxy.
		using var services = (await SqlBakCliApp.LoadFromJsonFileAsync()).ConfigureServices(new ServiceCollection())
			.AddSingleton(DispatchProxy.Create<ISourceObjectsHandlerFactory, SourceRecorder>()).BuildServiceProvider();
		SourceRecorder.Services = services;
		// The double-dollar raw string interpolates only {{Cli.Home}}, which leaves the JSON
		// braces literal.
		var jobSettings = JsonSerializer.Deserialize<AbstractJobSettingsDc>($$"""
			{ "type": "backup", "sources": [ { "type": "mssql", "id": "ms1", "user_name": "sa", "databases": [ "shop" ] } ],
			  "storages": [ { "type": "folder", "path": "{{Cli.Home}}" } ] }
			""", JsonHelper.JsonSerializerOptions)!.FromDc();

		// The run asks for a Differential backup. Only the context the source receives is checked,
		// not the job's result.
		await services.GetRequiredKeyedService<IJobRunner>(JobTypeEnum.Backup)
			.RunAsync(jobSettings, new BackupJobRunParams { JobRunId = "run", JobSettingsFilePath = "job.json", BackupKind = BackupKindEnum.Differential });

		Assert.True(SourceRecorder.Context!.AllowChangeBackupType);
	}

	[Fact]
	public async Task SystemAndTemporaryDatabasesAndSnapshots()
	{
		// These checks need no connection, so an empty provider and a loopback address are enough.
		var handler = CreateHandler(new ServiceCollection().BuildServiceProvider(), new Settings("127.0.0.1"));

		// MSDB is in upper case and is still detected as a system database.
		Assert.Equal(SourceObjectTypeEnum.MSSQL_System, await handler.GetObjectTypeAsync("MSDB"));
		Assert.Equal(SourceObjectTypeEnum.MSSQL_Temporary, await handler.GetObjectTypeAsync("tempdb"));
		Assert.Equal(SourceObjectTypeEnum.MSSQL_Custom, await handler.GetObjectTypeAsync("shop"));
		// tempdb cannot be backed up but master can. A database with SourceDatabaseName set is
		// also refused.
		Assert.False(new MsSqlDatabase("tempdb", []).IsBackupAllowed);
		Assert.True(new MsSqlDatabase("master", []).IsBackupAllowed);
		Assert.False(new MsSqlDatabase("shop_snap", []) { SourceDatabaseName = "shop" }.IsBackupAllowed);
	}

	[Fact]
	public async Task UnreachableServerAndDomainAccountFailBeforeAnyQuery()
	{
		var services = new ServiceCollection().BuildServiceProvider();

		// Nothing listens on loopback port 1. The refused connection surfaces from
		// GetSourceInfoAsync as SourceConnectionException, and the message quotes the data source.
		var refused = await Assert.ThrowsAsync<SourceConnectionException>(() => CreateHandler(services, new Settings("tcp:127.0.0.1,1")).GetSourceInfoAsync());
		// With integrated security and a domain-style user name, building the connection string
		// already throws, before any network call.
		var domain = Assert.Throws<SourceConnectionException>(() => CreateHandler(services, new Settings(".", true, @"CORP\backup")).ConnectionString);

		Assert.Equal("Failed to connect to server 'tcp:127.0.0.1,1'.", refused.Message);
		Assert.Equal("Impersonification is not supported.", domain.Message);
	}

	[Fact]
	public void ServerSideBackupFilesGoWithTheJobUnlessUnregistered()
	{
		_ = Cli.Home;
		// The full app services supply the ITemporaryObjectsHandler that the scope below comes
		// from.
		using var services = SqlBakCliApp.LoadFromJsonFileAsync().GetAwaiter().GetResult().ConfigureServices(new ServiceCollection()).BuildServiceProvider();
		var handler = CreateHandler(services, new Settings("127.0.0.1"));
		var folder = Directory.CreateTempSubdirectory().FullName;
		var (removed, kept) = (Path.Combine(folder, "a.bak"), Path.Combine(folder, "b.bak"));
		File.WriteAllText(removed, "x");
		File.WriteAllText(kept, "x");

		// Disposing the scope deletes the files still registered in it. The file that was
		// unregistered first survives.
		using (var scope = services.GetRequiredService<ITemporaryObjectsHandler>().BeginScope())
		{
			handler.RegisterBackupFiles(scope, [removed, kept]);
			handler.UnregisterBackupFiles(scope, [kept]);
		}

		Assert.False(File.Exists(removed));
		Assert.True(File.Exists(kept));
		// Removes the temporary folder and the file that was kept.
		Directory.Delete(folder, true);
	}
}
