/*
 * Builds the log level display name by filling {0} with every JobRunLogLevelEnum name, quoted and
 * joined by " | ", and {1} with the quoted default, Info.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;

/// <inheritdoc />
public sealed class LogLevelArgConverter : CliArgumentAttributeConverter
{
	/// <inheritdoc />
	public override string? GetDisplayName(string? displayName, Type resourceType)
	{
		// Sorted by numeric enum value, so the order follows the enum's values, not its
		// declaration.
		var valueNames = Enum.GetValues<JobRunLogLevelEnum>().OrderBy(p => p).Select(p => p.GetName());
		string s = base.GetDisplayName(displayName, resourceType);
		s = string.Format(s, string.Join(" | ", valueNames.Select(p => $"\"{p}\"")), $"\"{CliDefs.CommonJobCommand.Defaults.JobRunLogLevel.GetName()}\"");

		return s;
	}
}
