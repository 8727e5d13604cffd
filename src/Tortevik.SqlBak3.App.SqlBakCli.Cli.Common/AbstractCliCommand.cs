/*
 * Base for every CLI command: RunAsync logs the command and its parsed properties, then either
 * prints help (when ShowHelp holds any value) or hands off to the subclass's DoRunAsync, logging
 * and rethrowing any failure. Help text is assembled by reflection from the CliCommandAttribute on
 * the concrete type, followed by the option list that CliHelper.WriteCommandOptionsAsync prints.
 * Validate reports no errors unless a subclass overrides it.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Tortevik.Cli.Common;
using Tortevik.Common;
using Tortevik.Utils;
using Microsoft.Extensions.Logging;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

/// <inheritdoc cref="IValidatableModel" />
internal abstract class AbstractCliCommand : IValidatableModel
{
	/// <summary>
	/// Only null means "run the command"; any value, even false, switches RunAsync to help output.
	/// CliHelper.GetCliCommand also sets it to true directly when a help key is present.
	/// </summary>
	[CliArgument(
		new[] { CliDefs.CommonCommand.Key_ShowHelpFull, CliDefs.CommonCommand.Key_ShowHelpShort },

		IsRequired = false,
		DefaultValue = "true",

		ValueParserType = typeof(BooleanSwitchArgumentValueParser),
		ResourceType = typeof(CliStrings),
		DisplayName = nameof(CliStrings.Common_Arg_ShowHelp_DisplayName))]
	public bool? ShowHelp { get; set; }

	/// <summary>
	/// When true and running on Linux, the help usage line prefixes the program name with "sudo ".
	/// </summary>
	public virtual bool NeedSudo => false;

	public async Task<int> RunAsync(IServiceProvider serviceProvider, ILogger logger, CancellationToken cancellationToken = default)
	{
		string commandClass = GetType().Name;

		// Checking the level first avoids building the property string when information logging is
		// off.
		if (logger?.IsEnabled(LogLevel.Information) == true)
			logger?.LogInformation(@"Executing ""{commandClass}"" CLI command with properties: {commandProperties}.", commandClass, CliParser.CommandPropertiesToString(this));

		int exitCode;

		try
		{
			// Help and the real run are mutually exclusive; help always yields exit code 0.
			if (ShowHelp != null)
			{
				await this.DoWriteHelpAsync(cancellationToken).ConfigureAwait(false);
				exitCode = 0;
			}
			else
			{
				exitCode = await this.DoRunAsync(serviceProvider, cancellationToken).ConfigureAwait(false);
			}
		}
		catch
		{
			// The exception is rethrown unchanged, so callers decide the exit code for failures.
			logger?.LogError(@"Error executing ""{commandClass}"" CLI command.", commandClass);

			throw;
		}

		logger?.LogInformation(@"Finished ""{commandClass}"" CLI command with exit code: ""{exitCode}"".", commandClass, exitCode);

		return exitCode;
	}

	protected abstract Task<int> DoRunAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken);

	protected virtual async Task DoWriteHelpAsync(CancellationToken cancellationToken)
	{
		var cliCommandType = GetType();

		// Every concrete command must carry this attribute; its absence is a programming error and
		// throws DevException.
		CliCommandAttribute cliCommandAttribute =
			cliCommandType.GetCustomAttribute<CliCommandAttribute>(false) ??
			throw new DevException($@"Type ""{cliCommandType}"" have not ""{typeof(CliCommandAttribute)}"" attribute.");

		bool hasOptions = CliHelper.GetCliCommandArgumentAttributes(cliCommandType).Any();
		string programName = CliHelper.GetEntryProgramName();
		string commandName = cliCommandAttribute.Name;
		string commandDisplayName = cliCommandAttribute.GetDisplayName();
		string commandDescription = cliCommandAttribute.GetDescription();

		if (OperatingSystem.IsLinux() && NeedSudo)
		{
			programName = $@"sudo {programName}";
		}

		// Both templates take {0} as the program name and {1} as the command name; the options
		// variant is chosen when at least one visible argument exists.
		var usage = string.Format(hasOptions ? CliStrings.Common_UsageWithOptions_Msg2 : CliStrings.Common_Usage_Msg2, programName, commandName);
		await Console.Out.WriteLineAsync(usage, cancellationToken).ConfigureAwait(false);

		if (!string.IsNullOrEmpty(commandDisplayName))
		{
			await Console.Out.WriteLineAsync(cancellationToken).ConfigureAwait(false);
			await Console.Out.WriteLineAsync(commandDisplayName, cancellationToken).ConfigureAwait(false);
		}

		await this.WriteCommandOptionsAsync(cancellationToken).ConfigureAwait(false);

		if (!string.IsNullOrEmpty(commandDescription))
		{
			await Console.Out.WriteLineAsync(cancellationToken).ConfigureAwait(false);
			await Console.Out.WriteLineAsync(commandDescription, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Default has no rules, so an override that returns nothing means the command is valid.
	/// </summary>
	public virtual IEnumerable<ValidationResult> Validate()
	{
		return Enumerable.Empty<ValidationResult>();
	}
}
