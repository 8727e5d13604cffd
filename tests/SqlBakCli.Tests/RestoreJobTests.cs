/*
 * Runs the CLI's run-backup and run-restore commands end to end against the PostgreSQL and MariaDB
 * test servers, with one folder storage per test instance. It then checks SQL Server chain
 * building and cleanup on an in-memory backup list. Run writes a job file next to the storage
 * folder and passes it with --job-settings. PgSql and MySql build the source JSON, and Restore
 * adds the source and target names. The chain and cleanup tests share MsSqlItems through the
 * Backups context, which filters by backup type and records deletions.
 */
using Tortevik.SqlBak3.BackupChain;
using Tortevik.SqlBak3.Cleanup;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Cleanup;
using Tortevik.SqlBak3.Common.Source;
using static SqlBakCli.Tests.PgSqlSourceTests;

namespace SqlBakCli.Tests;

/// <summary>
/// run-restore: the backups that run-backup wrote to a folder storage, restored into the tests/services servers; and the
/// SQL Server backup chain and cleanup on lists of backups.
/// </summary>
[Collection(nameof(Cli))]
public class RestoreJobTests
{
	private readonly string _folder = Directory.CreateTempSubdirectory("sqlbak-restores-").FullName;

	private (int ExitCode, string Out, string Error) Run(string jobType, string sourceJson, string jobJson = "", params string[] args)
	{
		// The job file sits in the folder's parent, named after the folder, so it stays outside
		// the storage and is unique per test.
		var jobFile = Path.Combine(_folder, "..", Path.GetFileName(_folder) + ".json");
		// jobJson goes in just before "sources", so a non-empty fragment must end with a comma, as
		// the callers' fragments do.
		File.WriteAllText(jobFile, $$"""
			{ "type": "{{jobType}}", {{jobJson}} "sources": [ {{sourceJson}} ], "storages": [ { "type": "folder", "path": "{{_folder}}" } ] }
			""");
		return Cli.Run([$"run-{jobType}", "--job-settings", jobFile, .. args]);
	}

	/// <summary>
	/// id and backups_source_id are both pg1, the id the restore log uses when it looks up a backup
	/// chain.
	/// </summary>
	private static string PgSql(string databasesJson) => $$"""
		{ "type": "pgsql", "id": "pg1", "backups_source_id": "pg1", "host": "127.0.0.1", "port": {{File.ReadAllText("/tmp/sqlbak-cli-services/pgsql.port").Trim()}},
		  "user_name": "postgres", "user_password": "sqlbak-test", "databases": [ {{databasesJson}} ] }
		""";

	private (int ExitCode, string Out, string Error) Restore(string source, string target, string jobJson = "", params string[] args) =>
		Run("restore", PgSql($$"""{ "source_name": "{{source}}", "target_name": "{{target}}" }"""), jobJson, args);

	private static string Rows(string database) => Psql(database, "SELECT string_agg(name, ',' ORDER BY name) FROM items");

	/// <summary>
	/// Backs up rows a1 and a2, then adds "later". A restore that yields exactly a1,a2 must
	/// therefore come from the backup.
	/// </summary>
	private string BackupWithLaterRow(string jobJson = "")
	{
		var database = CreateDatabase("('a1'), ('a2')");
		Assert.Equal(0, Run("backup", PgSql($"\"{database}\""), jobJson).ExitCode);
		Psql(database, "INSERT INTO items VALUES ('later')");
		return database;
	}

	[Fact]
	public void NewestBackupRestoresIntoANewDatabaseAndTheSourceStaysAsItIs()
	{
		var database = BackupWithLaterRow();
		// An older backup that psql cannot load: only the newest backup belongs to the chain.
		var older = ObjectBackupFileInfo.BuildObjectBackupName(database, "pg1", BackupTypeEnum.PgSQL_Dump, DateTimeOffset.UtcNow.AddDays(-1));
		File.WriteAllText(Path.Combine(_folder, older + ".sql"), "not a dump;");

		var result = Restore(database, database + "_new");

		Assert.Equal(0, result.ExitCode);
		Assert.Contains("finished. Result: Success.", result.Out);
		Assert.Equal("a1,a2", Rows(database + "_new"));
		Assert.Equal("a1,a2,later", Rows(database));
	}

	[Fact]
	public void RestoreUnderAnotherNameGivesTheTargetTheDatabasesCommentAndGrantsAndLeavesTheSourceAlone()
	{
		// The row's text reads like DDL, to check that it is restored as data only.
		var database = CreateDatabase("('ALTER DATABASE other_db OWNER TO bob')");
		// A comment, PUBLIC's connect right revoked and a pg_monitor grant: database-level
		// settings that exist at backup time.
		Psql("postgres", $"COMMENT ON DATABASE {database} IS 'ddl test'; REVOKE CONNECT ON DATABASE {database} FROM PUBLIC; GRANT CONNECT ON DATABASE {database} TO pg_monitor");
		Assert.Equal(0, Run("backup", PgSql($"\"{database}\"")).ExitCode);
		// Changes the comment and regrants PUBLIC after the backup, so source and backup differ.
		Psql("postgres", $"COMMENT ON DATABASE {database} IS 'changed'; GRANT CONNECT ON DATABASE {database} TO PUBLIC");
		// Prints the comment, PUBLIC's connect right and pg_monitor's connect right, with t or f
		// for the rights.
		string Info(string name) => Psql("postgres", $"SELECT concat_ws(',', shobj_description(oid, 'pg_database'), has_database_privilege('public', oid, 'CONNECT'), has_database_privilege('pg_monitor', oid, 'CONNECT')) FROM pg_database WHERE datname = '{name}'");

		Assert.Equal(0, Restore(database, database + "_r").ExitCode);
		// The target gets the values from backup time.
		Assert.Equal("ddl test,f,t", Info(database + "_r"));
		Assert.Equal("ALTER DATABASE other_db OWNER TO bob", Rows(database + "_r"));
		// The source keeps the values set after the backup.
		Assert.Equal("changed,t,t", Info(database));
	}

	[Fact]
	public void RestoreOverTheSourceBringsBackTheBackupsRows()
	{
		var database = BackupWithLaterRow();

		Assert.Equal(0, Restore(database, database).ExitCode);
		// Restoring onto the source itself drops the row added after the backup.
		Assert.Equal("a1,a2", Rows(database));
	}

	[Fact]
	public void VerifyOnlyChangesNothing()
	{
		var database = BackupWithLaterRow();

		// Verify-only is checked for both an existing target name and a new one.
		Assert.Equal(0, Restore(database, database, "", "--verify-only").ExitCode);
		Assert.Equal(0, Restore(database, database + "_new", "", "--verify-only").ExitCode);
		Assert.Equal("a1,a2,later", Rows(database));
		Assert.Equal("0", Psql("postgres", $"SELECT count(*) FROM pg_database WHERE datname = '{database}_new'"));
	}

	[Fact]
	public void ObjectWithoutBackupFailsTheJobWithItsLogLine()
	{
		var result = Restore("no_such_database", "no_such_copy");

		// Exit code 3 marks a job that failed because no backup chain was found.
		Assert.Equal(3, result.ExitCode);
		Assert.Contains("[no_such_database]: try get backup chain with id pg1 from", result.Out);
	}

	[Fact]
	public void BackupInAZipWithPasswordRestores()
	{
		var database = BackupWithLaterRow("""  "compression": { "is_enabled": true, "password": "secret" }, """);

		Assert.Equal(0, Restore(database, database + "_new", """ "decompression": { "password": "secret" }, """).ExitCode);
		Assert.Equal("a1,a2", Rows(database + "_new"));
	}

	internal static string MySql(string databasesJson) => $$"""
		{ "type": "mysql", "id": "my1", "host": "127.0.0.1", "port": {{File.ReadAllText("/tmp/sqlbak-cli-services/mariadb.port").Trim()}},
		  "user_name": "sqlbak", "user_password": "sqlbak$test", "databases": [ {{databasesJson}} ] }
		""";

	[Fact]
	public void MySqlRestoreAppliesTheBinaryLogsAfterTheFullDump()
	{
		var database = MySqlSourceTests.CreateDatabase("('full')");
		Assert.Equal(0, Run("backup", MySql($"\"{database}\"")).ExitCode);
		MySqlSourceTests.Sql($"INSERT INTO {database}.items VALUES ('inc')");
		Thread.Sleep(1000);
		Assert.Equal(0, Run("backup", MySql($"\"{database}\""), "", "--backup-type", "incremental").ExitCode);

		// Restores the full dump and then the binary logs taken after it.
		var result = Run("restore", MySql($$"""{ "source_name": "{{database}}", "target_name": "{{database}}_new" }"""));

		Assert.Equal(0, result.ExitCode);
		Assert.Equal("full,inc", MySqlSourceTests.Rows(database + "_new"));
	}

	[Fact]
	public void MySqlIncrementalAfterANewFullBackupContinuesTheNewChainOnly()
	{
		var database = MySqlSourceTests.CreateDatabase("('full')");
		Assert.Equal(0, Run("backup", MySql($"\"{database}\"")).ExitCode);
		// Before the new full backup a log rotation, as another job's run or a server restart makes.
		foreach (var (sql, backupType) in new[] { ("INSERT INTO {0}.items VALUES ('inc')", "incremental"),
			("FLUSH BINARY LOGS; INSERT INTO {0}.items VALUES ('full2')", "full"), ("INSERT INTO {0}.items VALUES ('inc2')", "incremental") })
		{
			// Each step adds a row, waits, then runs the given backup type. The second step
			// rotates the binary logs before the new full backup.
			MySqlSourceTests.Sql(string.Format(sql, database));
			Thread.Sleep(1000);
			Assert.Equal(0, Run("backup", MySql($"\"{database}\""), "", "--backup-type", backupType).ExitCode);
		}

		var result = Run("restore", MySql($$"""{ "source_name": "{{database}}", "target_name": "{{database}}_new" }"""));

		Assert.Equal(0, result.ExitCode);
		// All four rows arrive: the second full backup holds full, inc and full2, and inc2 comes
		// from the logs after it.
		Assert.Equal("full,full2,inc,inc2", MySqlSourceTests.Rows(database + "_new"));
	}

	/// <summary>
	/// Implements both IBackupItem interfaces so one list can serve the chain builder and the
	/// cleanup. BackupAt is fixed when the item is built, DaysAgo before the current time.
	/// </summary>
	private sealed record Item(string Name, BackupTypeEnum BackupType, double DaysAgo) : Tortevik.SqlBak3.Common.BackupChain.IBackupItem, Tortevik.SqlBak3.Common.Cleanup.IBackupItem
	{
		public DateTimeOffset BackupAt { get; } = DateTimeOffset.UtcNow.AddDays(-DaysAgo);
	}

	/// <summary>
	/// Both lookups return the items of the requested types in list order. Deleted records what the
	/// cleanup removes.
	/// </summary>
	private sealed class Backups(params Item[] items) : IBackupChainBuilderContext<Item>, ICleanupContext
	{
		public List<Item> Deleted { get; } = [];

		public Task<Item[]> GetBackupsAsync(IEnumerable<BackupTypeEnum> backupTypes, CancellationToken cancellationToken = default) =>
			Task.FromResult(items.Where(p => backupTypes.Contains(p.BackupType)).ToArray());

		Task<IEnumerable<Tortevik.SqlBak3.Common.Cleanup.IBackupItem>> ICleanupContext.GetBackupsAsync(IEnumerable<BackupTypeEnum> backupTypes, CancellationToken cancellationToken) =>
			Task.FromResult<IEnumerable<Tortevik.SqlBak3.Common.Cleanup.IBackupItem>>(items.Where(p => backupTypes.Contains(p.BackupType)));

		public Task DeleteBackupAsync(Tortevik.SqlBak3.Common.Cleanup.IBackupItem backupItem, CancellationToken cancellationToken)
		{
			// The cast holds because this context only hands out Item objects.
			Deleted.Add((Item)backupItem);
			return Task.CompletedTask;
		}
	}

	// A differential after a copy-only full is based on the regular full before it.
	private static readonly Item[] MsSqlItems = [
		new("F0", BackupTypeEnum.MSSQL_Full, 12), new("L0", BackupTypeEnum.MSSQL_TransactionLog, 11),
		new("F1", BackupTypeEnum.MSSQL_Full, 10), new("L1", BackupTypeEnum.MSSQL_TransactionLog, 9), new("D1", BackupTypeEnum.MSSQL_Differential, 8),
		new("L2", BackupTypeEnum.MSSQL_TransactionLog, 7), new("CF", BackupTypeEnum.MSSQL_Full_CopyOnly, 6), new("D2", BackupTypeEnum.MSSQL_Differential, 5),
		new("L3", BackupTypeEnum.MSSQL_TransactionLog, 4), new("L4", BackupTypeEnum.MSSQL_TransactionLog, 3), new("LC", BackupTypeEnum.MSSQL_TransactionLog_CopyOnly, 2)];

	[Fact]
	public async Task MsSqlChainIsTheFullThenItsNewestDifferentialThenTheLogsAfterIt()
	{
		var backups = new Backups(MsSqlItems);
		// The first argument is null! and the build still succeeds for SourceTypeEnum.MsSql.
		var builder = BackupChainBuilderFactory.CreateBackupChainBuilder(null!, SourceTypeEnum.MsSql);

		// With no point in time: the newest regular full F1, the newest differential D2 (CF is
		// copy-only and does not become the base), then the regular logs after D2. LC is copy-only
		// and left out.
		Assert.Equal(["F1", "D2", "L3", "L4"], await builder.GetBackupChainAsync(backups, null).Select(p => p.Name).ToArrayAsync());
		// At 6.5 days ago D2 is too new, so D1 (8 days ago) follows F1, then L2 (7 days ago). L3
		// comes after that point.
		Assert.Equal(["F1", "D1", "L2"], await builder.GetBackupChainAsync(backups, DateTimeOffset.UtcNow.AddDays(-6.5)).Select(p => p.Name).ToArrayAsync());
	}

	[Fact]
	public async Task MsSqlCleanupKeepsEveryBackupThatAKeptOneDependsOn()
	{
		var backups = new Backups(MsSqlItems);
		// Fulls are kept for 4.5 days and the Incremental kind for 3.5 days. The Differential kind
		// is cleaned up but has no keep setting.
		var keepSettings = new Dictionary<BackupKindEnum, KeepSettings> { [BackupKindEnum.Full] = new(TimeSpan.FromDays(4.5)), [BackupKindEnum.Incremental] = new(TimeSpan.FromDays(3.5)) };

		await CleanupHandlerFactory.CreateCleanupHandler(SourceTypeEnum.MsSql, null)
			.CleanupAsync(backups, new CleanupParams(keepSettings, [BackupKindEnum.Full, BackupKindEnum.Differential, BackupKindEnum.Incremental]), CancellationToken.None);

		// F1 and L3 are past their limits but stay, because the kept L4 rests on L3, D2 and F1.
		// The older F0 and logs L0 to L2 go.
		Assert.Equal(["F0", "L0", "L1", "L2"], backups.Deleted.Select(p => p.Name));
	}
}
