/*
 * Marks properties with a MySQL command-line option name, optionally tied to one program, and
 * offers a static shortcut into the shared argument builder for this attribute type.
 */
using System.Collections.Generic;
using Tortevik.SqlBak3.App.Utils.Cli;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

internal class MySqlCliArgumentAttribute : CliArgumentAttribute<MySqlProgramEnum>
{
	public MySqlCliArgumentAttribute(string argumentName) : base(argumentName) { }
	public MySqlCliArgumentAttribute(string argumentName, MySqlProgramEnum program) : base(argumentName, program) { }

	/// <summary>
	/// With null options, what the builder uses depends on CliArgumentsBuilder.
	/// </summary>
	public static IEnumerable<string> EnumerateCliArguments(object value, CliArgumentBuilderOptions<MySqlProgramEnum>? options = null)
		=> CliArgumentsBuilder.EnumerateCliArguments<MySqlCliArgumentAttribute, MySqlProgramEnum>(value, options);
}
