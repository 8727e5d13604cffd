/*
 * Registered under an empty command name and hidden from listings, this command either prints the
 * product version or prints help for the whole application. When the version switch is not true,
 * DoRunAsync first shows the app settings file path if that file exists, then calls
 * DoWriteHelpAsync. That method uses the base help when the help switch is set. Otherwise it
 * builds a listing from the reflected command registry: a usage line, this command's own options,
 * then every visible named command in HelpIndex order, and finally a hint to run help.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Tortevik.Cli.Common;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

[CliCommand("", IsHidden = true)]
internal class EmptyCommand : AbstractCliCommand
{
    /// <summary>
    /// show-version
    /// </summary>
    [CliArgument(new[] { "version", "v" }, IsRequired = false, DefaultValue = "true",
        ValueParserType = typeof(BooleanSwitchArgumentValueParser), ResourceType = typeof(CliStrings),
        DisplayName = nameof(CliStrings.Help_Arg_ShowVersion_DisplayName))]
    public bool? ShowVersion { get; set; }
    
    /// <inheritdoc />
    protected override async Task<int> DoRunAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        // VERSION
        if (this.ShowVersion == true)
        {
            // Only the version string is printed; help and the settings path are skipped, and the
            // exit code is still 0.
            AppVersion version = serviceProvider.GetRequiredService<ISqlBakAppInfo>().ProductVersion;
            await Console.Out.WriteLineAsync(version.ToDisplayString(), cancellationToken).ConfigureAwait(false);
        }
        // HELP
        else
        {
            // App settings file path
            ISqlBakCliApp app = serviceProvider.GetRequiredService<ISqlBakCliApp>();
            string appSettingsFilePath = app.AppSettingsFilePath;
            // The path line and the blank line after it are written only when the settings file
            // exists on disk.
            if (File.Exists(appSettingsFilePath))
            {
                await Console.Out.WriteLineAsync(string.Format(CliStrings.Common_AppSettingsFilePath_Msg1, appSettingsFilePath), cancellationToken)
                    .ConfigureAwait(false);
                await Console.Out.WriteLineAsync(cancellationToken).ConfigureAwait(false);
            }

            // Help message
            await this.DoWriteHelpAsync(cancellationToken).ConfigureAwait(false);
        }

        // Both branches exit with 0; showing help is not treated as an error.
        return 0;
    }
        
    /// <inheritdoc />
    protected override async Task DoWriteHelpAsync(CancellationToken cancellationToken)
    {
        // Help for command 
        if (this.ShowHelp == true)
        {
            await base.DoWriteHelpAsync(cancellationToken).ConfigureAwait(false);
        }
        // Help for application
        else
        {
            Type type = this.GetType();
            
            // Throws DevException if this type lacks its CliCommand attribute.
            CliCommandAttribute cliCommandAttribute = type.GetCustomAttribute<CliCommandAttribute>(false)
                ?? throw new DevException($"Type {type} not have {typeof(CliCommandAttribute)} attribute.");

            string programName = CliHelper.GetEntryProgramName();

            // Write commands only with name
            CliHelper.CliCommandInfo[] allPublicCommands = CliHelper.GetAllCommands()
                .Where(p => !p.CliCommandAttribute.IsHidden)
                .Where(p => !string.IsNullOrWhiteSpace(p.CliCommandAttribute.Name))
                .OrderBy(p => p.CliCommandAttribute.HelpIndex)
                .ToArray();
                
            // Usage
            await Console.Out.WriteLineAsync(
                string.Format(CliStrings.Help_EmptyUsage_Msg1, programName), cancellationToken).ConfigureAwait(false);

            // Arguments
            await Console.Out.WriteLineAsync(cancellationToken).ConfigureAwait(false);
            await Console.Out.WriteLineAsync(CliStrings.Common_App_DisplayName, cancellationToken).ConfigureAwait(false);
            // Writes this command's own options under the application display name.
            await CliHelper.WriteCommandOptionsAsync(this, cancellationToken).ConfigureAwait(false);

            // The commands header and its blank lines are written only once, and only when at
            // least one visible named command exists. The blank-name filter also keeps this
            // nameless command out of the list.
            bool isHeaderWritten = false;
            
            // Commands
            foreach (CliHelper.CliCommandInfo command in allPublicCommands)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (!isHeaderWritten)
                {
                    await Console.Out.WriteLineAsync(cancellationToken).ConfigureAwait(false);
                    await Console.Out.WriteLineAsync(CliStrings.Help_CommandsHeader, cancellationToken).ConfigureAwait(false);
                    await Console.Out.WriteLineAsync(cancellationToken).ConfigureAwait(false);
                    isHeaderWritten = true;
                }
                
                // Name and display name are joined and then split into lines, so a multi-line
                // display name yields several lines. With pad P, name "encrypt" and a two-line
                // display name, the output is "Pencrypt - first" then "PPsecond".
                string[] lines = (CliDefs.HelpPadString + command.CliCommandAttribute.Name
                        + " - " + command.CliCommandAttribute.GetDisplayName())
                    .SplitToLines()
                    .ToArrayIfNotArray();

                for (int i = 0; i < lines.Length; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Use double identation for description lines
                    string line = i == 0
                        ? lines[i]
                        : CliDefs.HelpPadString + CliDefs.HelpPadString + lines[i];

                    await Console.Out.WriteLineAsync(line, cancellationToken).ConfigureAwait(false);
                }
            }

            await Console.Out.WriteLineAsync(cancellationToken).ConfigureAwait(false);
            
            // The closing hint uses the running process name rather than programName from
            // CliHelper, with "help" as the suggested command.
            string currentProcessName = Process.GetCurrentProcess().ProcessName;
            await Console.Out.WriteLineAsync(
                string.Format(CliStrings.Common_AppUsage_Msg2, currentProcessName, "help"), cancellationToken).ConfigureAwait(false);
        }
    }
}
