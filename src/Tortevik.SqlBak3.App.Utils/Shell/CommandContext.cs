/*
 * Carries the optional logger and the output and error callbacks that the shell command runner
 * calls for each line a command writes.
 */
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.Utils.Shell;

public class CommandContext(ILogger? logger)
{
	public ILogger? Logger { get; } = logger;

	public Func<CommandInfo, string, CancellationToken, Task>? OutputDataReceivedAsync { get; set; }

	public Func<CommandInfo, string, CancellationToken, Task>? ErrorDataReceivedAsync { get; set; }
}
