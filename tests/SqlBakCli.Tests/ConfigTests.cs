/*
 * Drives the CLI's config command through Cli.Run and reads the settings file at
 * Cli.SettingsFilePath directly as JSON. One test edits values into the file and checks two
 * things: a plain config run keeps them, and --reset removes them. The other writes an
 * out-of-range port and expects exit code 1 with an error that names the JSON path. Both tests
 * touch the same settings file, and the Cli collection keeps them from running in parallel with
 * the other CLI tests.
 */
using System.Text.Json.Nodes;

namespace SqlBakCli.Tests;

[Collection(nameof(Cli))]
public class ConfigTests
{
	[Fact]
	public void ConfigKeepsTheUsersValuesAndResetDropsThem()
	{
		// The next step reads the file, so this first run must leave a settings file at the path
		// it prints. The error text becomes the assertion message if the run fails.
		var (exitCode, output, error) = Cli.Run("config", "--output-info");
		Assert.True(exitCode == 0, error);
		Assert.Contains(Cli.SettingsFilePath, output);

		var settings = JsonNode.Parse(File.ReadAllText(Cli.SettingsFilePath))!;
		settings["agent_name"] = "agent-7";
		settings["smtp"] = JsonNode.Parse("""{"host": "127.0.0.1", "port": 2525, "from_email_address": "a@b.c"}""");
		File.WriteAllText(Cli.SettingsFilePath, settings.ToJsonString());

		Assert.Equal(0, Cli.Run("config").ExitCode);
		settings = JsonNode.Parse(File.ReadAllText(Cli.SettingsFilePath))!;
		Assert.Equal("agent-7", (string?)settings["agent_name"]);
		Assert.Equal(2525, (int?)settings["smtp"]!["port"]);

		Assert.Equal(0, Cli.Run("config", "--reset").ExitCode);
		settings = JsonNode.Parse(File.ReadAllText(Cli.SettingsFilePath))!;
		Assert.NotEqual("agent-7", (string?)settings["agent_name"]);
		Assert.Null(settings["smtp"]);
	}

	[Fact]
	public void InvalidSettingsFileGivesPathAndError()
	{
		// The settings file is shared, so its earlier content, or its absence, is saved here and
		// put back in finally.
		var saved = File.Exists(Cli.SettingsFilePath) ? File.ReadAllText(Cli.SettingsFilePath) : null;
		Directory.CreateDirectory(Path.GetDirectoryName(Cli.SettingsFilePath)!);
		// Port 70000 is above 65535, the largest TCP port number, so the error must point at
		// $.smtp.port.
		File.WriteAllText(Cli.SettingsFilePath, """{"smtp": {"host": "h", "from_email_address": "a@b.c", "port": 70000}}""");
		try
		{
			var (exitCode, _, error) = Cli.Run("config");

			Assert.Equal(1, exitCode);
			Assert.Contains("$.smtp.port: ", error);
		}
		finally
		{
			if (saved == null)
				File.Delete(Cli.SettingsFilePath);
			else
				File.WriteAllText(Cli.SettingsFilePath, saved);
		}
	}
}
