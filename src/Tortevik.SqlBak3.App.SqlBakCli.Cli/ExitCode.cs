namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

/// <summary>
/// The SQLBak CLI process exit codes.
/// </summary>
internal static class ExitCode
{
	/// <summary>
	/// The normal program's exit code.
	/// </summary>
	public const int Ok = 0;

	/// <summary>
	/// The program ended with an error.
	/// </summary>
	public const int Error = 1;

	/// <summary>
	/// The program operation was cancelled.
	/// </summary>
	public const int Cancelled = 2;

	/// <summary>
	/// The job ended with an error.
	/// </summary>
	public const int JobError = 3;
}
