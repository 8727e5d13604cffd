using System.Globalization;
using System.Reflection;
using System.Text;

namespace Tortevik.SqlBak3.App.Utils.Cli;

public static class CliArgumentsBuilder
{
	/// <summary>
	/// The command line arguments of the value's properties marked with <typeparamref name="TAttribute"/>, quoted for the shell.
	/// </summary>
	public static IEnumerable<string> EnumerateCliArguments<TAttribute, TProgram>(object value, CliArgumentBuilderOptions<TProgram>? options = null)
		where TAttribute : CliArgumentAttribute<TProgram>
		where TProgram : struct, Enum
	{
		foreach (var property in value.GetType().GetProperties())
		{
			var attribute = property.GetCustomAttribute<TAttribute>();
			// Skips properties without the attribute. When options name a program, also skips
			// arguments bound to another program. With OnlyProgramArguments, also skips unbound
			// ones.
			if (attribute is null || (attribute.Program is { } program && options is not null && !program.Equals(options.Program))
				|| (attribute.Program is null && options?.OnlyProgramArguments == true))
			{
				continue;
			}

			var propertyValue = property.GetValue(value);
			// Null and default values are omitted, so the program falls back to its own default.
			if (propertyValue is null || Equals(propertyValue, attribute.DefaultValue))
			{
				continue;
			}

			var name = (options?.Prefix ?? "--") + attribute.ArgumentName;
			if (propertyValue is bool flag)
			{
				// Bools are written as "name=1"/"name=0". With EmptyBoolValue, only the bare name
				// is written, and only for true.
				if (options?.EmptyBoolValue != true)
				{
					yield return $"{name}={(flag ? 1 : 0)}";
				}
				else if (flag)
				{
					yield return name;
				}
			}
			else
			{
				// Invariant culture keeps numbers and dates independent of locale. An empty prefix
				// marks an option-file line.
				yield return $"{name}=\"{Escape(Convert.ToString(propertyValue, CultureInfo.InvariantCulture) ?? string.Empty, options?.Prefix == string.Empty)}\"";
			}
		}
	}

	/// <summary>
	/// Escapes a value put between double quotes on the shell's command line, or (with no prefix) in a line of an option file,
	/// which takes <c>$</c> and <c>`</c> as they are.
	/// </summary>
	private static string Escape(string value, bool isOptionFileLine)
	{
		var result = new StringBuilder(value.Length);
		var isWindowsLine = !isOptionFileLine && OperatingSystem.IsWindows();
		var backslashes = 0;
		foreach (var c in value)
		{
			// On the Windows command line, backslashes before a quote are doubled and the quote is
			// escaped. For example, a\"b becomes a\\\"b.
			if (isWindowsLine && c == '"')
			{
				result.Append('\\', backslashes);
			}
			backslashes = c == '\\' ? backslashes + 1 : 0;
			// Elsewhere each backslash is escaped too. On a non-Windows shell, $ and ` are escaped
			// to stop expansion.
			if (c == '"' || ((isOptionFileLine || !OperatingSystem.IsWindows()) && c == '\\') || (!isOptionFileLine && !OperatingSystem.IsWindows() && c is '$' or '`'))
			{
				result.Append('\\');
			}
			result.Append(c);
		}
		// Trailing backslashes are doubled so they do not escape the closing quote, e.g. C:\dir\
		// becomes C:\dir\\.
		if (isWindowsLine)
		{
			result.Append('\\', backslashes);
		}
		return result.ToString();
	}
}
