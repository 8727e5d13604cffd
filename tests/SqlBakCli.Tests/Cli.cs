/*
 * Runs the program's Main in-process with standard output and error captured, and restores the
 * console writers afterwards. HOME is pointed once at a temporary folder, so the app settings file
 * lives there. Tests that call Run join a collection that disables parallel runs, because the
 * console writers are process-wide.
 */
using Tortevik.SqlBak3.App.SqlBakCli;
using Tortevik.SqlBak3.App.SqlBakCli.Common;

namespace SqlBakCli.Tests;

/// <summary>
/// Runs the program as a user would, in a home folder of its own, and keeps what it printed.
/// </summary>
internal static class Cli
{
	public static readonly string Home = Directory.CreateTempSubdirectory("sqlbak-cli-home-").FullName;

	static Cli()
	{
		Environment.SetEnvironmentVariable("HOME", Home);
	}

	/// <summary>
	/// Asks the app for its own settings path, so tests write the same file the program reads.
	/// </summary>
	public static string SettingsFilePath => SqlBakCliApp.BuildAppSettingsFilePathAsync(null).GetAwaiter().GetResult();

	public static (int ExitCode, string Out, string Error) Run(params string[] args)
	{
		var (stdout, stderr) = (Console.Out, Console.Error);
		using var outWriter = new StringWriter();
		using var errorWriter = new StringWriter();
		Console.SetOut(outWriter);
		Console.SetError(errorWriter);
		try
		{
			int exitCode = Program.Main(args).GetAwaiter().GetResult();
			return (exitCode, outWriter.ToString(), errorWriter.ToString());
		}
		finally
		{
			Console.SetOut(stdout);
			Console.SetError(stderr);
		}
	}
}

[CollectionDefinition(nameof(Cli), DisableParallelization = true)]
public class CliCollection
{
}
