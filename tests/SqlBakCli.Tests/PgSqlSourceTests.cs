/*
 * Runs the PostgreSQL source handler against a live cluster whose port the services script writes
 * to a file. Psql runs the psql client with PGPASSWORD, CreateDatabase makes a uniquely named
 * database with an items table, and BackupAsync and RestoreAsync wrap the handler calls with
 * minimal contexts and write into this instance's temporary folder. RestoreJobTests imports Psql
 * and CreateDatabase statically.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.PgSql;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.Ssh.Common;

namespace SqlBakCli.Tests;

/// <summary>
/// The PostgreSQL source handler on the cluster of tests/services.
/// </summary>
public class PgSqlSourceTests
{
	/// <summary>
	/// ConnectedDatabase is passed to the handler. Psql creates Settings(null) and uses only its
	/// host, port and password.
	/// </summary>
	private record Settings(string? ConnectedDatabase) : IPgSqlSettings
	{
		public string PgSqlBinFolder => null!;
		public string Host => "127.0.0.1";
		public int? Port { get; } = int.Parse(File.ReadAllText("/tmp/sqlbak-cli-services/pgsql.port").Trim());
		public string UserName => "postgres";
		public string UserPassword => "sqlbak-test";
		public int? ConnectTimeout => null;
		public int? CommandTimeout => null;
		public SshTunnelSettings? SshTunnelSettings => null;
		public string Encoding => null!;
	}

	private readonly string _folder = Directory.CreateTempSubdirectory("sqlbak-cli-pgsql-").FullName;

	/// <summary>
	/// The handler connects to postgres unless the caller names another database.
	/// </summary>
	private PgSqlObjectsHandler CreateHandler(string? connectedDatabase = "postgres") =>
		new(new ServiceCollection().BuildServiceProvider(), new Settings(connectedDatabase), _folder);

	/// <summary>
	/// -tAX prints bare unaligned tuples and skips psqlrc. ON_ERROR_STOP=1 makes a failing
	/// statement end with a non-zero exit, which becomes an exception carrying stderr.
	/// </summary>
	internal static string Psql(string database, string sql, string sqlOption = "-c")
	{
		var settings = new Settings(null);
		var startInfo = new ProcessStartInfo("psql", ["-h", settings.Host, "-p", $"{settings.Port}", "-U", "postgres", "-d", database, "-tAX", "-v", "ON_ERROR_STOP=1", sqlOption, sql])
		{
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			Environment = { ["PGPASSWORD"] = settings.UserPassword },
		};
		using var process = Process.Start(startInfo)!;
		var output = process.StandardOutput.ReadToEnd();
		var error = process.StandardError.ReadToEnd();
		process.WaitForExit();
		return process.ExitCode == 0 ? output.Trim() : throw new InvalidOperationException(error);
	}

	internal static string CreateDatabase(string rows)
	{
		// Keeps 12 random hex digits after "src_".
		var name = $"src_{Guid.NewGuid():N}"[..16];
		// CREATE DATABASE runs from postgres. The table is then created by connecting to the new
		// database itself.
		Psql("postgres", $"CREATE DATABASE {name}");
		Psql(name, $"CREATE TABLE items(name text); INSERT INTO items VALUES {rows};");
		return name;
	}

	private async Task<SourceObjectBackup> BackupAsync(PgSqlObjectsHandler handler, string database)
	{
		var backupParams = new PgSqlDatabaseBackupParams(new CommonSourceObject(database), BackupTypeEnum.PgSQL_Dump) { BackupFolder = _folder };
		var context = new ObjectBackupContext
		{
			SourceId = "pg1",
			SourceObjectsForBackup = [],
			PathResolver = new PathResolver(),
			NotifyBackupStartedAsync = (args, _) => Task.FromResult(ObjectBackupFileInfo.BuildObjectBackupName(args.ObjectName, args.SourceId, args.BackupType, args.BackupAt)),
			NotifyBackupSpecificInfoAsync = (_, _) => Task.CompletedTask,
		};
		return await handler.BackupObjectAsync(backupParams, context);
	}

	/// <summary>
	/// The restore source name comes from the backup's source object.
	/// </summary>
	private static Task RestoreAsync(PgSqlObjectsHandler handler, SourceObjectBackup backup, string target, bool verifyOnly = false) =>
		handler.RestoreObjectAsync(
			new PgSqlDatabaseRestoreParams(backup.SourceObject.Name, target,
				[new SourceObjectBackup<IDownloadTraceInfo>(backup.SourceObject, backup.BackupType, backup.BackupAt, backup.BackupFiles, null!)]) { VerifyOnly = verifyOnly },
			new ObjectRestoreContext { SourceId = "pg1", PathResolver = new PathResolver() });

	[Fact]
	public async Task RestoreUnderNewNameLeavesTheSourceAndVerifyOnlyChangesNothing()
	{
		var handler = CreateHandler();
		var source = CreateDatabase("('one'), ('two')");
		var backup = await BackupAsync(handler, source);
		// This row comes after the backup, so it must not appear in the restored copy.
		Psql(source, "INSERT INTO items VALUES ('after backup')");
		var target = "Restored_" + source;

		await RestoreAsync(handler, backup, target);
		await RestoreAsync(handler, backup, target + "_v", verifyOnly: true);

		Assert.Equal("one,two", Psql(target, "SELECT string_agg(name, ',' ORDER BY name) FROM items"));
		Assert.Equal("after backup,one,two", Psql(source, "SELECT string_agg(name, ',' ORDER BY name) FROM items"));
		// The verify-only target database is never created.
		Assert.Equal("0", Psql("postgres", $"SELECT count(*) FROM pg_database WHERE datname = '{target}_v'"));
	}
}
