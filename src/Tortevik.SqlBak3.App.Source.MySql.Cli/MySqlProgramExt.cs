/*
 * Maps MySqlProgramEnum values to executable names and resolves a program's full path through
 * MySqlBinarySelector. GetMySqlProgramFilePathAsync creates a new selector on each call from the
 * connection and logger and passes on the connection's UseDefaultSourceBinaryFolderOnly flag.
 * GetProgramName hands PlatformSwitch two choices per program, a name with the .exe suffix and the
 * bare name, and returns the one it selects.
 */
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Connection;
using Tortevik.SqlBak3.App.Utils.Platform;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

/// <summary>
/// Provides extension methods for the "MySqlProgram" enum type.
/// </summary>
internal static class MySqlProgramExt
{
	/// <summary>
	/// Bare executable names, used as the second PlatformSwitch choice; the first choice is the
	/// same name with .exe appended.
	/// </summary>
	private const string MySqlProgramName = "mysql";
	private const string MySqlDumpProgramName = "mysqldump";
	private const string MySqlBinLogProgramName = "mysqlbinlog";
	private const string MySqlConfigEditorProgramName = "mysql_config_editor";

	/// <summary>
	/// Resolves the MySQL program file name.
	/// </summary>
	/// <exception cref="ExternalException"></exception>
	public static async Task<string> GetMySqlProgramFilePathAsync(this MySqlProgramEnum program, MySqlConnection connection, ILogger? logger,
		CancellationToken cancellationToken = default)
	{
		var selector = new MySqlBinarySelector(connection, logger);
		// No caching happens here, so every call repeats the selector's lookup.
		var result = await selector.GetProgramFilePathAsync(program, connection.UseDefaultSourceBinaryFolderOnly, cancellationToken).ConfigureAwait(false);
		return result;
	}

	/// <exception cref="DevException"></exception>
	internal static string GetProgramName(this MySqlProgramEnum program)
	{
		// CommonConnection throws DevException saying no program is specified, and any value
		// outside the listed members throws DevException wrapping an ArgumentOutOfRangeException.
		var result = program switch
		{
			MySqlProgramEnum.MySql => PlatformSwitch.GetValue("mysql.exe", MySqlProgramExt.MySqlProgramName),
			MySqlProgramEnum.MySqlDump => PlatformSwitch.GetValue("mysqldump.exe", MySqlProgramExt.MySqlDumpProgramName),
			MySqlProgramEnum.MySqlBinLog => PlatformSwitch.GetValue("mysqlbinlog.exe", MySqlProgramExt.MySqlBinLogProgramName),
			MySqlProgramEnum.MySqlConfigEditor => PlatformSwitch.GetValue("mysql_config_editor.exe",
				MySqlProgramExt.MySqlConfigEditorProgramName),
			MySqlProgramEnum.CommonConnection => throw new DevException($"MySQL program is not specified."),
			_ => throw new DevException($"Can't get name of \"{program}\" MySQL program.", new ArgumentOutOfRangeException(nameof(program), program, "Unknown MySQL program."))
		};
		return result;
	}
}
