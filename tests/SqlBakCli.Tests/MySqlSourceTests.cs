/*
 * Runs the MySQL source handler against a live MariaDB server whose port the services script
 * writes to a file. Sql runs the mysql client with the password in MYSQL_PWD, CreateDatabase makes
 * a uniquely named database with an items table, and Rows reads that table back. BackupAsync and
 * RestoreAsync wrap the handler calls with minimal contexts and write dumps into this instance's
 * temporary folder. RestoreJobTests reuses Sql, Rows and CreateDatabase.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.MySql;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MySql;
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
		/// <summary>
		/// The port is read from the services file each time a Settings is created.
		/// </summary>
		public int? Port { get; } = int.Parse(File.ReadAllText("/tmp/sqlbak-cli-services/mariadb.port").Trim());
		public string UserName => "sqlbak";
		public string UserPassword => "sqlbak$test";
		public int? ConnectTimeout => 10;
		public int? CommandTimeout => null;
		public int? MaxPacketSize => null;
		public SshTunnelSettings? SshTunnelSettings => null;
	}

	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own empty dump folder. The
	/// file-count asserts rely on this.
	/// </summary>
	private readonly string _folder = Directory.CreateTempSubdirectory("sqlbak-cli-mysql-").FullName;

	private MySqlObjectsHandler CreateHandler() => new(new ServiceCollection().BuildServiceProvider(), new Settings(), _folder);

	/// <summary>
	/// --no-defaults skips option files and -N drops column headers. Returns the trimmed output, or
	/// throws with stderr when the exit code is not zero.
	/// </summary>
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

	/// <summary>
	/// Joins the names sorted and comma-separated, for example "one,two", so row sets compare as
	/// plain strings.
	/// </summary>
	internal static string Rows(string database) => Sql($"SELECT GROUP_CONCAT(name ORDER BY name) FROM `{database}`.items");

	internal static string CreateDatabase(string rows)
	{
		// "src_" plus 32 hex digits, cut to 16 characters, leaves 12 random hex digits.
		var name = $"src_{Guid.NewGuid():N}"[..16];
		// rows is inserted as written, so callers pass VALUES tuples such as "('a1'), ('b1')".
		Sql($"CREATE DATABASE {name}; CREATE TABLE {name}.items(name varchar(20)); INSERT INTO {name}.items VALUES {rows};");
		return name;
	}

	private async Task<SourceObjectBackup> BackupAsync(MySqlObjectsHandler handler, string database)
	{
		var backupParams = new MySqlDatabaseBackupParams(new CommonSourceObject(database), BackupTypeEnum.MySql_Dump) { BackupFolder = _folder };
		// NotifyBackupStartedAsync returns the name the handler gives the dump. Building that name
		// with ObjectBackupFileInfo lets the tests predict the file name.
		var context = new ObjectBackupContext
		{
			SourceId = "my1",
			SourceObjectsForBackup = [],
			PathResolver = new PathResolver(),
			NotifyBackupStartedAsync = (args, _) => Task.FromResult(ObjectBackupFileInfo.BuildObjectBackupName(args.ObjectName, args.SourceId, args.BackupType, args.BackupAt)),
			NotifyBackupSpecificInfoAsync = (_, _) => Task.CompletedTask,
		};
		return await handler.BackupObjectAsync(backupParams, context);
	}

	/// <summary>
	/// Each backup becomes a download record with null trace info. VerifyOnly decides between a
	/// real restore and a check only.
	/// </summary>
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
			// The dump file is the backup name plus ".sql", and it lives in the backup folder.
			var expectedName = ObjectBackupFileInfo.BuildObjectBackupName(database, "my1", BackupTypeEnum.MySql_Dump, backup.BackupAt) + ".sql";
			Assert.Equal(Path.Combine(_folder, expectedName), Assert.Single(backup.BackupFiles));
			Assert.Contains($"USE `{database}`;", File.ReadAllText(Path.Combine(_folder, expectedName)));
		}
		// Exactly one dump per database.
		Assert.Equal(2, Directory.GetFiles(_folder, "*.sql").Length);
	}

	[Fact]
	public async Task RestoreUnderNewNameLeavesTheSourceAndVerifyOnlyChangesNothing()
	{
		var handler = CreateHandler();
		var source = CreateDatabase("('one'), ('two')");
		var backup = await BackupAsync(handler, source);
		// This row is added after the backup, so it must not appear in the restored copy.
		Sql($"INSERT INTO {source}.items VALUES ('after backup')");
		var target = "Restored_" + source;

		await RestoreAsync(handler, source, target, false, backup);
		await RestoreAsync(handler, source, target + "_v", true, backup);

		Assert.Equal("one,two", Rows(target));
		Assert.Equal("after backup,one,two", Rows(source));
		// The verify-only restore never creates its target schema.
		Assert.Equal("0", Sql($"SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '{target}_v'"));
	}

	[Fact]
	public async Task BackupOfMissingDatabaseFails()
	{
		var exception = await Assert.ThrowsAsync<SourceObjectNotFoundException>(() => BackupAsync(CreateHandler(), "no_such_database"));

		Assert.Contains("\"no_such_database\"", exception.Message);
		// The failed backup leaves no partial file behind.
		Assert.Empty(Directory.GetFiles(_folder));
	}

	[Fact]
	public async Task ScriptRunsAndAFailingStatementAfterAGoodOneThrows()
	{
		var database = CreateDatabase("('x')");
		var handler = CreateHandler();

		var result = await handler.ExecuteScriptAsync(new SourceScript($"UPDATE {database}.items SET name = 'changed';", 30), new ScriptExecuteContext());
		// The first statement succeeds and the second fails. The statements are separated by a
		// line break.
		var exception = await Assert.ThrowsAsync<SourceUnexpectedException>(() => handler.ExecuteScriptAsync(
			new SourceScript($"UPDATE {database}.items SET name = 'again';{Environment.NewLine}SELECT * FROM {database}.no_such_table;", 30), new ScriptExecuteContext()));

		Assert.Equal(SourceScriptExecuteResultEnum.Success, result);
		// "again" shows that the first statement stayed applied after the second one failed.
		Assert.Equal("again", Rows(database));
		// The server's error message is carried as the inner exception.
		Assert.Contains("no_such_table", exception.InnerException!.Message);
	}
}
