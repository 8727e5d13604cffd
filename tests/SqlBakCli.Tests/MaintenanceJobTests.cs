/*
 * Runs run-maintenance through the CLI on databases created by the PgSqlSourceTests and
 * MySqlSourceTests helpers, then checks the effects. A shell script writes a marker file, and SQL
 * scripts change rows that are read back with Psql and Rows. RunMaintenance writes a job with one
 * source and the given handlers, in order, next to the marker. The tests cover a failing script
 * stopping later handlers, and continue_on_error letting them run.
 */
using static SqlBakCli.Tests.PgSqlSourceTests;

namespace SqlBakCli.Tests;

/// <summary>
/// run-maintenance: shell scripts and SQL scripts on the PostgreSQL and MariaDB of tests/services.
/// </summary>
[Collection(nameof(Cli))]
public class MaintenanceJobTests
{
	/// <summary>
	/// Each test instance gets a new temporary folder. The marker exists only if a shell script
	/// ran.
	/// </summary>
	private readonly string _marker = Path.Combine(Directory.CreateTempSubdirectory("sqlbak-maintenance-").FullName, "marker.txt");

	private (int ExitCode, string Out, string Error) RunMaintenance(string sourceJson, params string[] handlers)
	{
		var jobFile = Path.ChangeExtension(_marker, ".json");
		// Handlers are joined in the order given, and they run in that order.
		File.WriteAllText(jobFile, $$"""{ "type": "maintenance", "sources": [ { {{sourceJson}}, "maintenance_handlers": [ {{string.Join(", ", handlers)}} ] } ] }""");
		return Cli.Run("run-maintenance", "--job-settings", jobFile);
	}

	private (int ExitCode, string Out, string Error) RunOnPgSql(string database, params string[] handlers) => RunMaintenance($$"""
		"type": "pgsql", "host": "127.0.0.1", "port": {{File.ReadAllText("/tmp/sqlbak-cli-services/pgsql.port").Trim()}}, "user_name": "postgres",
		"user_password": "sqlbak-test", "connected_database": "{{database}}"
		""", handlers);

	private static string SqlScript(string text, bool continueOnError = false) =>
		$$"""{ "type": "source_script", "text": "{{text}}", "timeout": 30, "continue_on_error": {{(continueOnError ? "true" : "false")}} }""";

	private string ShellScript() => $$"""{ "type": "shell_script", "text": "echo done > {{_marker}}" }""";

	[Fact]
	public void ShellAndSqlScriptsRunOnThePgSqlSource()
	{
		var database = CreateDatabase("('a1')");

		var result = RunOnPgSql(database, ShellScript(), SqlScript("UPDATE items SET name = 'maintained';"));

		Assert.Equal(0, result.ExitCode);
		Assert.Contains("Source maintaining: 'SQL script' operation, 'PostgreSQL' database source", result.Out);
		Assert.Equal("done", File.ReadAllText(_marker).Trim());
		Assert.Equal("maintained", Psql(database, "SELECT name FROM items"));
	}

	[Fact]
	public void FailingSqlScriptFailsTheJobAndSkipsTheRestUnlessItMayContinueOnError()
	{
		var database = CreateDatabase("('a1')");

		// The failing SQL script ends the job with exit code 3 before the shell script runs, so no
		// marker is written.
		var failed = RunOnPgSql(database, SqlScript("SELECT * FROM no_such_table;"), ShellScript());
		Assert.Equal(3, failed.ExitCode);
		Assert.Contains("no_such_table", failed.Out);
		Assert.False(File.Exists(_marker));

		// With continue_on_error the same failure is passed over, the shell script still runs, and
		// the job exits with 0.
		Assert.Equal(0, RunOnPgSql(database, SqlScript("SELECT * FROM no_such_table;", true), ShellScript()).ExitCode);
		Assert.True(File.Exists(_marker));
	}

	[Fact]
	public void SqlScriptRunsOnTheMySqlSource()
	{
		// The MySQL source gives no database, so the script names the table with its database
		// prefix.
		var database = MySqlSourceTests.CreateDatabase("('a1')");

		var result = RunMaintenance($$"""
			"type": "mysql", "host": "127.0.0.1", "port": {{File.ReadAllText("/tmp/sqlbak-cli-services/mariadb.port").Trim()}}, "user_name": "sqlbak",
			"user_password": "sqlbak$test"
			""", SqlScript($"UPDATE {database}.items SET name = 'maintained';"));

		Assert.Equal(0, result.ExitCode);
		Assert.Equal("maintained", MySqlSourceTests.Rows(database));
	}
}
