/*
 * Entry point of the command-line tool. It parses the command, loads the app settings, builds the
 * services and runs the command, returning its result as the exit code. Ctrl+C cancels a shared
 * token instead of ending the process, and any other failure prints its message in red and returns
 * the error code.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.SqlBakCli.Cli;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Common;

namespace Tortevik.SqlBak3.App.SqlBakCli;

internal static class Program
{
	public static async Task<int> Main(string[] args)
	{
		using var cancellationTokenSource = new CancellationTokenSource();
		ConsoleCancelEventHandler onCancel = (_, e) =>
		{
			// Keeps the process alive, so the running command can stop through the token and the
			// method can return the cancelled exit code.
			e.Cancel = true;
			cancellationTokenSource.Cancel();
		};
		Console.CancelKeyPress += onCancel;
		try
		{
			AbstractCliCommand command = CliHelper.GetCliCommand(args);
			SqlBakCliApp app = await SqlBakCliApp.LoadFromJsonFileAsync(cancellationToken: cancellationTokenSource.Token).ConfigureAwait(false);
			await using ServiceProvider serviceProvider = app.ConfigureServices(new ServiceCollection()).BuildServiceProvider();
			ILogger logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(app.ProductFolderName);
			return await command.RunAsync(serviceProvider, logger, cancellationTokenSource.Token).ConfigureAwait(false);
		}
		catch (OperationCanceledException) when (cancellationTokenSource.IsCancellationRequested)
		{
			// Only a cancellation caused by Ctrl+C maps to Cancelled. Any other
			// OperationCanceledException falls through to the general handler below.
			return ExitCode.Cancelled;
		}
		catch (Exception e)
		{
			// The previous console color is saved and restored, so only the error line is red.
			ConsoleColor color = Console.ForegroundColor;
			Console.ForegroundColor = ConsoleColor.Red;
			await Console.Error.WriteLineAsync(e.Message).ConfigureAwait(false);
			Console.ForegroundColor = color;
			return ExitCode.Error;
		}
		finally
		{
			// Runs before the token source is disposed at the end of the method, so a later Ctrl+C
			// never reaches a disposed source.
			Console.CancelKeyPress -= onCancel;
		}
	}
}
