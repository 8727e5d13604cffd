/*
 * Finds command classes by reflection, resolves the command named by the first argument and binds
 * the remaining arguments to it, lists each command's argument attributes, and prints the options
 * section of help. The command list is rebuilt on every call; only the entry program name is
 * cached.
 */
using System.Reflection;
using Tortevik.Cli.Common;
using Tortevik.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

internal static class CliHelper
{
	/// <summary>
	/// Filled on first use and reused afterwards.
	/// </summary>
	private static string? _entryProgramName;

	public static string GetEntryProgramName()
	{
		_entryProgramName ??= Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location);

		return _entryProgramName;
	}

	public static CliCommandInfo[] GetAllCommands()
	{
		// Only subclasses of AbstractCliCommand that also carry CliCommandAttribute count as
		// commands; a null assembly yields an empty array.
		var types = Assembly.GetAssembly(typeof(AbstractCliCommand))?.GetTypes()
			.Where(p => (p.IsSubclassOf(typeof(AbstractCliCommand))))
			.Select(p => new
			{
				CliCommandType = p,
				CliCommandAttribute = p.GetCustomAttribute<CliCommandAttribute>(false),
			})
			.Where(p => p.CliCommandAttribute != null)
			.Select(p => new CliCommandInfo
			{
				CliCommandType = p.CliCommandType,
				CliCommandAttribute = p.CliCommandAttribute!,
			})
			.ToArray();

		return types ?? [];
	}

	public static AbstractCliCommand GetCliCommand(string[] args)
	{
		var commandName = args.FirstOrDefault();
		AbstractCliCommand? instance;

		// No arguments, or a first argument that is an option such as "--version", means no
		// command name, so the whole array is parsed as EmptyCommand.
		if (string.IsNullOrEmpty(commandName) || commandName.StartsWith('-'))
		{
			instance = CliParser.Parse(typeof(EmptyCommand), args, out _, StringComparer.Ordinal) as AbstractCliCommand;
		}
		else
		{
			// Names match exactly and case-sensitively; an unknown name throws with the formatted
			// message.
			var commandType = GetAllCommands().Where(p => string.Equals(p.CliCommandAttribute.Name, commandName, StringComparison.Ordinal)).Select(p => p.CliCommandType).FirstOrDefault() ??
				throw new InvalidOperationException(string.Format(AppStrings.Common_UnknownCommand_Err1, commandName));

			var cliProperties = CliParser.Load(args.Skip(1), StringComparer.Ordinal);

			// A help request skips parsing entirely and creates a blank instance, so other
			// arguments are not bound.
			if (cliProperties.ContainsKey(CliDefs.CommonCommand.Key_ShowHelpFull) || cliProperties.ContainsKey(CliDefs.CommonCommand.Key_ShowHelpShort))
			{
				instance = Activator.CreateInstance(commandType) as AbstractCliCommand;
				if (instance != null)
				{
					instance.ShowHelp = true;
				}
			}
			else
			{
				instance = CliParser.Parse(commandType, cliProperties, StringComparer.Ordinal) as AbstractCliCommand;
			}
		}

		return instance ?? throw new DevException("");
	}

	public static CliArgumentAttribute[] GetCliCommandArgumentAttributes(Type cliCommandType, bool skipHidden = true)
	{
		// Reads public instance properties with CliArgumentAttribute, drops hidden ones unless
		// skipHidden is false, and orders them by HelpIndex.
		return cliCommandType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
			.Select(p => p.GetCustomAttribute<CliArgumentAttribute>()).OfType<CliArgumentAttribute>()
			.Where(p => !skipHidden || !p.GetIsHidden()).OrderBy(p => p.HelpIndex).ToArray();
	}

	/// <summary>
	/// Runs on the thread pool. The header prints only before the first named option. Names
	/// ["help","h"] give "--help, -h"; multi-line display names indent continuation lines by two
	/// pads.
	/// </summary>
	public static Task WriteCommandOptionsAsync(this AbstractCliCommand command, CancellationToken cancellationToken)
	{
		var task = Task.Run(() =>
		{
			bool headerWritten = false;

			var properties = GetCliCommandArgumentAttributes(command.GetType(), true);
			foreach (var property in properties)
			{
				cancellationToken.ThrowIfCancellationRequested();

				string? optionName = property.Names.Length switch
				{
					>= 2 => $"--{property.Names[0]}, -{property.Names[1]}",
					1 => $"--{property.Names.First()}",
					_ => null,
				};

				if (optionName != null)
				{
					if (!headerWritten)
					{
						Console.WriteLine();
						Console.WriteLine(CliStrings.Help_OptionsHeader);
						Console.WriteLine();
						headerWritten = true;
					}

					var optionLines =
						$"{CliDefs.HelpPadString}{optionName} - {property.GetDisplayName()}"
							.SplitToLines()
							.ToArrayIfNotArray();

					for (int i = 0; i < optionLines.Length; i++)
					{
						cancellationToken.ThrowIfCancellationRequested();

						var line = (i == 0 ? optionLines[i] : $"{CliDefs.HelpPadString}{CliDefs.HelpPadString}{optionLines[i]}");
						Console.WriteLine(line);
					}
				}
			}
		}, cancellationToken);

		return task;
	}

	/// <summary>
	/// Pairs a command type with its attribute for name lookup.
	/// </summary>
	public class CliCommandInfo
	{
		public required Type CliCommandType { get; set; }
		public required CliCommandAttribute CliCommandAttribute { get; set; }
	}
}
