using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Utils.Shell;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli;

/// <summary>
/// Provides extension methods for the "PgSqlCommand" types.
/// </summary>
internal static class PgSqlCommandExt
{
	/// <summary>
	/// Creates the "CommandContext" instance that hands the command's output lines to its callbacks.
	/// </summary>
	internal static CommandContext CreateCommandContext(this IPgSqlBaseCommand command, ILogger? logger)
	{
		// Callbacks the command does not set are left unassigned on the context.
		var result = new CommandContext(logger);

		if (command.ErrorStringReceivedAsync is { } errorCallback)
		{
			// The first delegate argument is dropped. Only the line and the token reach the
			// callback.
			result.ErrorDataReceivedAsync = (p, s, ct) => errorCallback(s, ct);
		}

		if (command.OutputStringReceivedAsync is { } outputCallback)
		{
			result.OutputDataReceivedAsync = (p, s, ct) => outputCallback(s, ct);
		}

		return result;
	}
}
