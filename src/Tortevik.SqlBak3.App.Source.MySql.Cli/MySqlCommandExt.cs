using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Utils.Shell;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

/// <summary>
/// Provides extension methods for the "MySqlCommand" types.
/// </summary>
internal static class MySqlCommandExt
{
	/// <summary>
	/// Creates the "CommandContext" instance.
	/// </summary>
	/// <param name="command">The command instance.</param>
	/// <param name="logger">The logger.</param>
	/// <returns>The new "CommandContext" instance.</returns>
	internal static CommandContext CreateCommandContext(this IMySqlBaseCommand command, ILogger? logger)
	{
		var result = new CommandContext(logger);

		// Each callback is wired only when the command supplies one; otherwise the context handler
		// stays unset.
		if (command.ErrorStringReceivedAsync is { } errorCallback)
		{
			// The adapter drops the first lambda parameter because command callbacks take only the
			// string and token.
			result.ErrorDataReceivedAsync = (p, s, ct) => errorCallback(s, ct);
		}

		if (command.OutputStringReceivedAsync is { } outputCallback)
		{
			result.OutputDataReceivedAsync = (p, s, ct) => outputCallback(s, ct);
		}

		return result;
	}
}
