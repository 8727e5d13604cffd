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
			if (attribute is null || (attribute.Program is { } program && options is not null && !program.Equals(options.Program)))
			{
				continue;
			}

			var propertyValue = property.GetValue(value);
			if (propertyValue is null || Equals(propertyValue, attribute.DefaultValue))
			{
				continue;
			}

			var name = "--" + attribute.ArgumentName;
			if (propertyValue is bool flag)
			{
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
				yield return $"{name}=\"{Escape(Convert.ToString(propertyValue, CultureInfo.InvariantCulture) ?? string.Empty)}\"";
			}
		}
	}

	/// <summary>
	/// Escapes a value put between double quotes on the shell's command line.
	/// </summary>
	private static string Escape(string value)
	{
		var result = new StringBuilder(value.Length);
		foreach (var c in value)
		{
			if (c == '"' || (!OperatingSystem.IsWindows() && c is '\\' or '$' or '`'))
			{
				result.Append('\\');
			}
			result.Append(c);
		}
		return result.ToString();
	}
}
