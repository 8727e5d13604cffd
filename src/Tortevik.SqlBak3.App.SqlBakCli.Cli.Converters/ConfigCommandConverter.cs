/*
 * Picks the config command's display name and description by operating system, ignoring the key it
 * is given and passing a Windows or Linux resource key to the base lookup instead.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;

/// <inheritdoc />
internal sealed class ConfigCommandConverter : CliCommandAttributeConverter
{
	/// <inheritdoc />
	public override string? GetDisplayName(string? displayName, Type resourceType)
	{
		string result;

		// Any OS other than Windows or Linux throws NotSupportedException, so help fails there.
		if (OperatingSystem.IsWindows())
			result = base.GetDisplayName(nameof(CliStrings.Config_Cmd_DisplayName_Windows), resourceType);

		else if (OperatingSystem.IsLinux())
			result = base.GetDisplayName(nameof(CliStrings.Config_Cmd_DisplayName_Linux), resourceType);

		else
			throw new NotSupportedException();

		return result;
	}

	/// <inheritdoc />
	public override string? GetDescription(string? description, Type resourceType)
	{
		// Same OS branching as the display name, with the description keys.
		string result;

		if (OperatingSystem.IsWindows())
			result = base.GetDescription(nameof(CliStrings.Config_Cmd_Description_Windows), resourceType);

		else if (OperatingSystem.IsLinux())
			result = base.GetDescription(nameof(CliStrings.Config_Cmd_Description_Linux), resourceType);

		else
			throw new NotSupportedException();

		return result;
	}
}
