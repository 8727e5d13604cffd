namespace Tortevik.SqlBak3.App.Utils.Cli;

/// <summary>
/// Marks a property whose value goes to a program's command line as <c>--name=value</c>.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public abstract class CliArgumentAttribute<TProgram> : Attribute
	where TProgram : struct, Enum
{
	protected CliArgumentAttribute(string argumentName) => ArgumentName = argumentName;

	/// <param name="program">The only program that takes the argument.</param>
	protected CliArgumentAttribute(string argumentName, TProgram program) : this(argumentName) => Program = program;

	public string ArgumentName { get; }

	public TProgram? Program { get; }

	/// <summary>
	/// The program's own default: a value equal to it is left out.
	/// </summary>
	public object? DefaultValue { get; set; }
}

public class CliArgumentBuilderOptions<TProgram>
	where TProgram : struct, Enum
{
	public TProgram Program { get; init; }

	public Version? ProgramVersion { get; init; }

	/// <summary>
	/// Only the arguments marked for <see cref="Program"/>, not those of every program (e.g. for an option file of its own).
	/// </summary>
	public bool OnlyProgramArguments { get; init; }

	/// <summary>
	/// Goes before each argument's name.
	/// </summary>
	public string Prefix { get; init; } = "--";

	/// <summary>
	/// A true value is written as a bare <c>--name</c> (and a false one is left out), not as <c>--name=1</c>.
	/// </summary>
	public bool EmptyBoolValue { get; init; }
}
