/*
 * Runs shell command lines one at a time through cmd.exe or /bin/sh and streams each standard
 * output and error line to callbacks held in a CommandContext. ExecuteCommandAsync is the core
 * loop. LoadConsoleOutputAsync wraps it by swapping the context's output callback for one that
 * also collects lines, and the string and XML readers build on that. The user and group helpers
 * run small system commands through the same path. Cancellation kills the process tree and then
 * throws.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.Utils.Shell;

/// <summary>
/// Runs command lines through the system shell.
/// </summary>
public static class CommandHandler
{
	/// <summary>
	/// Runs the commands; the output lines go to the context's callbacks.
	/// </summary>
	/// <exception cref="ExternalException">A command exited with an error and <see cref="CommandInfo.StopOnError"/> is set.</exception>
	public static async Task ExecuteCommandAsync(CommandInfo commandInfo, CommandContext commandContext, CancellationToken cancellationToken = default)
	{
		// Commands run in order, each after the previous one has exited. With StopOnError set, a
		// failing command ends the loop.
		foreach (var command in commandInfo.Commands)
		{
			// A fresh list for each command, so the error message holds only this command's stderr
			// lines.
			var errors = new List<string>();
			int exitCode = await RunAsync(command, commandInfo, commandContext,
				line => commandContext.OutputDataReceivedAsync?.Invoke(commandInfo, line, cancellationToken) ?? Task.CompletedTask,
				line =>
				{
					errors.Add(line);
					return commandContext.ErrorDataReceivedAsync?.Invoke(commandInfo, line, cancellationToken) ?? Task.CompletedTask;
				},
				cancellationToken).ConfigureAwait(false);
			if (exitCode != 0)
			{
				// For example, exit code 2 with two stderr lines gives the header followed by
				// those two lines, each on its own line. With no stderr lines, no newline is
				// added.
				var message = $"The command exited with code {exitCode}: {command}{(errors.Count > 0 ? Environment.NewLine : null)}{string.Join(Environment.NewLine, errors)}";
				if (commandInfo.StopOnError)
				{
					throw new ExternalException(message, exitCode);
				}
				// Without StopOnError the failure is only logged as a warning, and the next
				// command still runs.
				commandContext.Logger?.LogWarning("{message}", message);
			}
		}
	}

	public static async Task<IReadOnlyList<string>> LoadConsoleOutputAsync(CommandInfo commandInfo, CommandContext commandContext, CancellationToken cancellationToken = default)
	{
		var lines = new List<string>();
		var callback = commandContext.OutputDataReceivedAsync;
		// The context's callback is replaced for this call and restored in finally. Each line is
		// still passed on to the previous callback if there was one.
		commandContext.OutputDataReceivedAsync = (p, s, ct) =>
		{
			lines.Add(s);
			return callback?.Invoke(p, s, ct) ?? Task.CompletedTask;
		};
		try
		{
			await ExecuteCommandAsync(commandInfo, commandContext, cancellationToken).ConfigureAwait(false);
		}
		finally
		{
			commandContext.OutputDataReceivedAsync = callback;
		}
		return lines;
	}

	/// <summary>
	/// Lines are joined with the platform newline, with no trailing newline.
	/// </summary>
	public static async Task<string> LoadConsoleOutputAsStringAsync(CommandInfo commandInfo, CommandContext commandContext, CancellationToken cancellationToken = default) =>
		string.Join(Environment.NewLine, await LoadConsoleOutputAsync(commandInfo, commandContext, cancellationToken).ConfigureAwait(false));

	/// <summary>
	/// The rows of a command's XML output (<c>&lt;row&gt;&lt;field name="…"&gt;</c>, as <c>mysql --xml</c> writes them), each field set
	/// to the property of its name (in any case).
	/// </summary>
	public static async IAsyncEnumerable<T> EnumerateXmlOutputAsync<T>(CommandInfo commandInfo, CommandContext commandContext,
		[EnumeratorCancellation] CancellationToken cancellationToken = default) where T : class, new()
	{
		// All output is collected before parsing, so rows are yielded only after every command has
		// exited. Output that is not well-formed XML makes XDocument.Parse throw.
		var output = await LoadConsoleOutputAsStringAsync(commandInfo, commandContext, cancellationToken).ConfigureAwait(false);
		foreach (var row in XDocument.Parse(output).Descendants("row"))
		{
			var item = new T();
			foreach (var field in row.Elements("field"))
			{
				// A field without a name attribute looks up an empty name, finds no property and
				// is skipped. Names match properties regardless of case.
				var property = typeof(T).GetProperty((string?)field.Attribute("name") ?? string.Empty, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				// A field carrying a nil attribute in any namespace leaves the property at its
				// default, e.g. null for an int? property.
				if (property is not null && field.Attributes().All(x => x.Name.LocalName != "nil"))
				{
					// Nullable types convert to their underlying type with the invariant culture,
					// so "3.5" becomes 3.5 for a double? property. A value that cannot convert
					// throws.
					property.SetValue(item, Convert.ChangeType(field.Value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, CultureInfo.InvariantCulture));
				}
			}
			yield return item;
		}
	}

	/// <summary>
	/// The name of the user who runs the program (under sudo: the user who called sudo).
	/// </summary>
	public static string GetUserName() =>
		OperatingSystem.IsLinux() && Environment.GetEnvironmentVariable("SUDO_USER") is { Length: > 0 } sudoUser ? sudoUser : Environment.UserName;

	public static async Task<string> GetUserHomePathAsync(string? userName, ILogger? logger = default, CancellationToken cancellationToken = default)
	{
		string currentHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		// An empty name, or the current user with a known profile folder, returns the current home
		// without running any command.
		if (string.IsNullOrEmpty(userName) || (userName == Environment.UserName && !string.IsNullOrEmpty(currentHome)))
		{
			return currentHome;
		}
		if (OperatingSystem.IsLinux())
		{
			// getent prints a colon-separated passwd entry whose sixth field is the home folder.
			// For example, "user:x:1000:1000::/home/user:/bin/sh" gives /home/user.
			var entry = await LoadConsoleOutputAsStringAsync(new CommandInfo($"getent passwd \"{userName}\""), new CommandContext(logger), cancellationToken).ConfigureAwait(false);
			var fields = entry.Split(':');
			return fields.Length > 5 && fields[5].Length > 0 ? fields[5] : throw new InvalidOperationException($"Can't find the home folder of the user \"{userName}\".");
		}
		// On other systems the home is taken as a sibling of the current profile folder. For
		// example, C:\Users\current becomes C:\Users\other for the user other.
		return Path.Combine(Path.GetDirectoryName(currentHome) ?? currentHome, userName);
	}

	private static async Task<int> RunAsync(string command, CommandInfo commandInfo, CommandContext commandContext,
		Func<string, Task> onOutput, Func<string, Task> onError, CancellationToken cancellationToken)
	{
		// The whole command line goes to the shell as one argument after /c or -c, so the shell
		// handles any pipes and redirections in it.
		var startInfo = new ProcessStartInfo(OperatingSystem.IsWindows() ? "cmd.exe" : "/bin/sh")
		{
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
			StandardOutputEncoding = commandInfo.Encoding,
			StandardErrorEncoding = commandInfo.Encoding,
		};
		startInfo.ArgumentList.Add(OperatingSystem.IsWindows() ? "/c" : "-c");
		startInfo.ArgumentList.Add(command);
		// These entries override any inherited variable of the same name.
		foreach (var variable in commandInfo.EnvironmentVariables)
		{
			startInfo.Environment[variable.Key] = variable.Value;
		}

		commandContext.Logger?.LogDebug("Executing the command: {command}", command);
		using var process = Process.Start(startInfo) ?? throw new InvalidOperationException($"Can't start the command: {command}");
		// Cancellation kills the whole process tree. An InvalidOperationException, as thrown when
		// the process has already exited, is ignored.
		await using var registration = cancellationToken.Register(() =>
		{
			try
			{
				process.Kill(true);
			}
			catch (InvalidOperationException)
			{
			}
		});

		// Both streams are drained at the same time. Reading one and then the other could stall if
		// the process fills the other pipe's buffer first.
		await Task.WhenAll(
			ReadLinesAsync(process.StandardOutput, onOutput),
			ReadLinesAsync(process.StandardError, async line =>
			{
				commandContext.Logger?.LogDebug("{line}", line);
				await onError(line).ConfigureAwait(false);
			})).ConfigureAwait(false);
		// The wait itself is not cancellable, because a cancel already kills the process. The
		// token is checked right after, so a cancelled run throws instead of returning the killed
		// process's exit code.
		await process.WaitForExitAsync(CancellationToken.None).ConfigureAwait(false);
		cancellationToken.ThrowIfCancellationRequested();
		return process.ExitCode;
	}

	private static async Task ReadLinesAsync(StreamReader reader, Func<string, Task> onLine)
	{
		// Reads until the process closes the stream, awaiting each callback before reading the
		// next line.
		while (await reader.ReadLineAsync().ConfigureAwait(false) is { } line)
		{
			await onLine(line).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Linux-only helpers marked for the analyzer, so callers must check the platform first.
	/// </summary>
	[SupportedOSPlatform("linux")]
	public static class Linux
	{
		public static Task ExecuteCommandAsync(CommandInfo commandInfo, CommandContext commandContext, CancellationToken cancellationToken = default) =>
			CommandHandler.ExecuteCommandAsync(commandInfo, commandContext, cancellationToken);

		/// <summary>
		/// The || true keeps the exit code at 0 for a missing group, so the answer depends only on
		/// whether getent printed a line.
		/// </summary>
		public static async Task<bool> IsGroupExistAsync(string groupName, ILogger? logger = default, CancellationToken cancellationToken = default) =>
			(await LoadConsoleOutputAsync(new CommandInfo($"getent group \"{groupName}\" || true"), new CommandContext(logger), cancellationToken).ConfigureAwait(false)).Count > 0;

		public static bool IsCommandExist(IEnumerable<string> commands, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? foundCommand)
		{
			// PATH folders come first, then the standard system folders, and Union drops
			// duplicates. The first command, in the order given, that exists in any folder wins.
			var folders = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(':', StringSplitOptions.RemoveEmptyEntries)
				.Union(["/usr/sbin", "/sbin", "/usr/bin", "/bin"]);
			foundCommand = commands.FirstOrDefault(c => folders.Any(f => File.Exists(Path.Combine(f, c))));
			return foundCommand != null;
		}

		/// <summary>
		/// Trim drops the trailing newline around the group name.
		/// </summary>
		public static async Task<string> GetPrimaryUserGroupAsync(string userName, ILogger? logger = default, CancellationToken cancellationToken = default) =>
			(await LoadConsoleOutputAsStringAsync(new CommandInfo($"id -gn \"{userName}\""), new CommandContext(logger), cancellationToken).ConfigureAwait(false)).Trim();
	}
}
