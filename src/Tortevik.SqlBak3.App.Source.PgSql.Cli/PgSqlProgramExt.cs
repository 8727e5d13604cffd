/*
 * Maps a PostgreSQL program enum value to its executable. GetProgramName picks the file name for
 * the current platform, and GetPgSqlProgramFilePath asks a PgSqlBinarySelector built from the
 * connection for the full path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tortevik.Common;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;
using Tortevik.SqlBak3.App.Utils.Platform;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli {
    static class PgSqlProgramExt {
        private const string PgSqlProgramName = "psql";
        private const string PgSqlDumpProgramName = "pg_dump";

        public static async Task<string> GetPgSqlProgramFilePath(this PgSqlProgramEnum program, PgSqlConnection connection, ILogger logger, CancellationToken cancellationToken = default) {
            PgSqlBinarySelector selector = new PgSqlBinarySelector(connection, logger);
            // The connection's UseDefaultSourceBinaryFolderOnly flag is handed to the selector, so
            // the search scope comes from the connection settings.
            var result = await selector.GetProgramFilePathAsync(program, connection.UseDefaultSourceBinaryFolderOnly, cancellationToken).ConfigureAwait(false);
            return result;
        }

        public static string GetProgramName(this PgSqlProgramEnum program) {
            // PlatformSwitch.GetValue receives the .exe name first and the bare name second. None
            // and any unknown value throw DevException, the unknown case wrapping an
            // ArgumentOutOfRangeException.
            return program switch {
                PgSqlProgramEnum.PgSql => PlatformSwitch.GetValue("psql.exe", PgSqlProgramName),
                PgSqlProgramEnum.PgDump => PlatformSwitch.GetValue("pg_dump.exe", PgSqlDumpProgramName),
                PgSqlProgramEnum.None => throw new DevException("PostgreSQL program is not specified."),
                _ => throw new DevException($"Can't get name of \"{program}\" PostgreSQL program.", new ArgumentOutOfRangeException(nameof(program), program, "Unknown PostgreSQL program.")),
            };
        }
    }
}
