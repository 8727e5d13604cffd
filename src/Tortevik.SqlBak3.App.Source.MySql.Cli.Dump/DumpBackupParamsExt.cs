/*
 * Turns the MySqlCliArgument-tagged properties of DumpBackupParams into mysqldump command-line
 * arguments, passing the shared builder the mysqldump program and its version.
 */
using System.Collections.Generic;
using Tortevik.SqlBak3.App.Utils.Cli;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Dump;

internal static class DumpBackupParamsExt
{
	internal static IEnumerable<string> EnumerateCliArguments(this DumpBackupParams backupParams, System.Version programVersion)
		=> CliArgumentsBuilder.EnumerateCliArguments<MySqlCliArgumentAttribute, MySqlProgramEnum>(backupParams,
			new() { Program = MySqlProgramEnum.MySqlDump, ProgramVersion = programVersion });
}
