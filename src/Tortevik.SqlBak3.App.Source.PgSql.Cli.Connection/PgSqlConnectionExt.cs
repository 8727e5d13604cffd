/*
 * Builds the arguments shared by every PostgreSQL program call: those generated from the
 * connection settings for the given program and version, followed by --no-password.
 */
using System.Runtime.CompilerServices;
using Tortevik.SqlBak3.App.Utils.Cli;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;

internal static class PgSqlConnectionExt
{
    internal static IEnumerable<string> EnumerateCommonCliArguments(this PgSqlConnection connection, PgSqlProgramEnum pgSqlProgram, Version? programVersion = null)
    {
        // Read on first enumeration, so changes made to Settings before that, such as the tunnel's
        // local host and port, are used.
        var settings = connection.Settings;
        var options = new CliArgumentBuilderOptions<PgSqlProgramEnum>
        {
            Program = pgSqlProgram,
            ProgramVersion = programVersion,
            EmptyBoolValue = true
        };

        foreach (var parameter in PgSqlCliArgumentAttribute.EnumerateCliArguments(settings, options)) yield return parameter;

        yield return "--no-password"; // This option suppresses the prompt prompting for passwords
    }
}
