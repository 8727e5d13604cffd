/*
 * Drops or creates a database by putting an escaped, quoted name into a SQL statement and running
 * it through PgSqlCommand on the given connection. Both methods pass the name through
 * PrepareObjectName first.
 */
using System.Threading.Tasks;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Command;
using Tortevik.SqlBak3.App.Source.PgSql.Cli.Connection;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace Tortevik.SqlBak3.App.Source.PgSql.Helpers {
    /// <summary>
    /// Предоставляет класс для работы с объектами базы данных.
    /// </summary>
    static class PgSqlDatabaseHelper {
        public static Task DropDatabaseAsync(PgSqlConnection connection, string databaseName, ILogger logger, CancellationToken cancellationToken = default) {
            string objectName = PrepareObjectName(databaseName);
            // With IF EXISTS, PostgreSQL does not report an error when the database is already
            // absent.
            string sql = $"DROP DATABASE IF EXISTS {objectName};";

            return new PgSqlCommand(connection, sql, logger).ExecuteAsync(cancellationToken);
        }

        public static Task CreateDatabaseAsync(PgSqlConnection connection, string databaseName, ILogger logger, CancellationToken cancellationToken = default) {
            string objectName = PrepareObjectName(databaseName);
            string sql = $"CREATE DATABASE {objectName};";

            return new PgSqlCommand(connection, sql, logger).ExecuteAsync(cancellationToken);
        }

        /// <summary>
        /// Escapes the name as a psql object name, then wraps it in backslash-escaped quotes. On
        /// Linux a backtick or dollar gains a backslash, and a single quote is doubled. A double
        /// quote becomes \"\"; for example my"db becomes \"my\"\"db\".
        /// </summary>
        private static string PrepareObjectName(string name) {
            string escapedObjectName = PgSqlHelper.EscapeConsoleArgumentValue(name, Cli.PgSqlProgramEnum.PgSql, true);
            return PgSqlHelper.QuoteConsoleObjectName(escapedObjectName);
        }
    }
}
