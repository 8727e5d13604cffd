using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

/// <summary>
/// Runs maintenance job.
/// </summary>
[CliCommand("run-maintenance", Converter = typeof(RunJobCommandConverter), HelpIndex = 0,
    ResourceType = typeof(CliStrings),
    DisplayName = nameof(CliStrings.RunMaintenanceJob_Cmd_DisplayName),
    Description = nameof(CliStrings.RunMaintenanceJob_Cmd_Description2))]
internal class RunMaintenanceJobCommand : AbstractJobRunCommand<MaintenanceJobSettingsDc>
{
}
