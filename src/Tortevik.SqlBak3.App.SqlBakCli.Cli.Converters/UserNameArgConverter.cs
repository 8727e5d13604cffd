/*
 * Hides the user-name option on Windows, shows it on Linux, throws elsewhere; the incoming
 * isHidden is ignored.
 */
using Tortevik.Cli.Common;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;

/// <inheritdoc />
internal sealed class UserNameArgConverter : CliArgumentAttributeConverter
{
	/// <inheritdoc />
	public override bool? GetIsHidden(bool isHidden)
	{
		bool isHiddenR;

		if (OperatingSystem.IsWindows())
		{
			isHiddenR = true;
		}
		else if (OperatingSystem.IsLinux())
		{
			isHiddenR = false;
		}
		else
		{
			throw new NotSupportedException();
		}

		return isHiddenR;
	}
}
