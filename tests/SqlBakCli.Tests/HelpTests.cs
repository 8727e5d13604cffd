/*
 * Runs the CLI with no arguments, with --version, with a command's --help, with an unknown command
 * and with an unknown option. It checks the exit codes and the text printed to standard output or
 * standard error. Successful runs return 0. Errors return 1 and mention the offending name in the
 * error text.
 */
namespace SqlBakCli.Tests;

[Collection(nameof(Cli))]
public class HelpTests
{
	[Fact]
	public void NoArgumentsListsTheCommands()
	{
		var (exitCode, output, _) = Cli.Run();

		Assert.Equal(0, exitCode);
		Assert.Contains("Commands:", output);
		Assert.Contains("    config - ", output);
		Assert.Contains("    encrypt - ", output);
	}

	[Fact]
	public void VersionPrintsTheProductVersion()
	{
		var (exitCode, output, _) = Cli.Run("--version");

		Assert.Equal(0, exitCode);
		// Version.ToString(3) keeps three components, e.g. 1.2.3 from 1.2.3.0. The trimmed CLI
		// output must be exactly that form of the entry assembly's version.
		Assert.Equal(System.Reflection.Assembly.GetEntryAssembly()!.GetName().Version!.ToString(3), output.Trim());
	}

	[Fact]
	public void CommandHelpPrintsUsageAndOptions()
	{
		var (exitCode, output, _) = Cli.Run("encrypt", "--help");

		Assert.Equal(0, exitCode);
		Assert.Contains(" encrypt [options]", output);
		Assert.Contains("--text, -t - ", output);
		Assert.Contains("--file, -f - ", output);
	}

	[Fact]
	public void UnknownCommandFails()
	{
		var (exitCode, _, error) = Cli.Run("no-such-command");

		Assert.Equal(1, exitCode);
		Assert.Contains("\"no-such-command\"", error);
	}

	[Fact]
	public void UnsupportedArgumentFails()
	{
		var (exitCode, _, error) = Cli.Run("encrypt", "--no-such-option");

		Assert.Equal(1, exitCode);
		Assert.Contains("no-such-option", error);
	}
}
