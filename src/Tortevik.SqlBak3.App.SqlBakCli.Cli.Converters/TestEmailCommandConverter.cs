/*
 * Fills the test-email description template with the program name as {0} and "test-email" as {1}.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;

/// <inheritdoc />
internal sealed class TestEmailCommandConverter : CliCommandAttributeConverter
{
	/// <inheritdoc />
	public override string? GetDescription(string? description, Type resourceType)
	{
		string s = base.GetDescription(description, resourceType);

		s = string.Format(
			s,
			CliHelper.GetEntryProgramName(),
			CliDefs.TestEmailCommand.CommandName);

		return s;
	}
}
