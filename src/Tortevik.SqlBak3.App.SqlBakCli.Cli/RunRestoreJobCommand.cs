/*
 * Defines the run-restore command, which adds a verify-only switch to the shared job-run arguments
 * and passes it on through GetArgs.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Parsers;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

/// <summary>
/// Runs restore job.
/// </summary>
[CliCommand("run-restore", Converter = typeof(RunJobCommandConverter), HelpIndex = 1, 
    ResourceType = typeof(CliStrings),
    DisplayName = nameof(CliStrings.RunRestoreJob_Cmd_DisplayName),
    Description = nameof(CliStrings.RunRestoreJob_Cmd_Description2))]
internal sealed class RunRestoreJobCommand : AbstractJobRunCommand<RestoreJobSettingsDc>
{
    /// <summary>
    /// Restore verify only.
    /// </summary>
    /// <code>[--verify-only|--verify-only true|--verify-only false|--vo|--vo true|--vo false]</code>
    [CliArgument(new[] { "verify-only", "vo" }, IsRequired = false, DefaultValue = "true",
        ValueParserType = typeof(BooleanSwitchArgumentValueParser), HelpIndex = 2, ResourceType = typeof(CliStrings),
        DisplayName = nameof(CliStrings.RunRestoreJob_Arg_VerifyOnly_DisplayName))]
    public bool? VerifyOnly { get; set; }

    /// <inheritdoc />
    protected override IDictionary<string, object?> GetArgs()
    {
        // The base arguments come first, so the verify-only entry set here replaces any entry with
        // that key.
        IDictionary<string, object?> dic = base.GetArgs();
        // Null (switch not given) and false both become false, so the consumer always gets a bool
        // rather than null.
        dic["verify-only"] = this.VerifyOnly == true;
        return dic;
    }
}
