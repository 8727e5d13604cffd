/*
 * Shared by the three job commands: fills {0} with the program name and {1} with the command name
 * chosen by which description resource key was passed.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;

/// <inheritdoc />
internal sealed class RunJobCommandConverter : CliCommandAttributeConverter
{
	/// <inheritdoc />
	public override string? GetDescription(string? description, Type resourceType)
	{
		string s = base.GetDescription(description, resourceType);
		// Any key other than the backup or maintenance one yields "run-restore".
		s = string.Format(s, CliHelper.GetEntryProgramName(), description switch
		{
			nameof(CliStrings.RunBackupJob_Cmd_Description2) => CliDefs.BackupCommand.CommandName,
			nameof(CliStrings.RunMaintenanceJob_Cmd_Description2) => CliDefs.MaintenanceCommand.CommandName,
			_ => CliDefs.RestoreCommand.CommandName,
		});

		return s;
	}
}
