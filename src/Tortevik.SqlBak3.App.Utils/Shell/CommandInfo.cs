using System.Text;

namespace Tortevik.SqlBak3.App.Utils.Shell;

/// <summary>
/// Shell command lines to run one after another.
/// </summary>
public class CommandInfo(IEnumerable<string> commands, bool stopOnError)
{
	public CommandInfo(string command) : this([command], true)
	{
	}

	public CommandInfo(string command, bool stopOnError) : this([command], stopOnError)
	{
	}

	public string[] Commands { get; } = [.. commands];

	/// <summary>
	/// When set, a command that exits with an error stops the rest and throws; otherwise the error is logged and the rest run.
	/// </summary>
	public bool StopOnError { get; } = stopOnError;

	public Encoding? Encoding { get; init; }

	public IDictionary<string, string> EnvironmentVariables { get; init; } = new Dictionary<string, string>();
}
