/*
 * Specializes the generic CLI argument attribute for PostgreSQL programs, optionally tied to one
 * program, and offers a shortcut that turns an object's attributed properties into arguments.
 */
using Tortevik.SqlBak3.App.Utils.Cli;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli {
    class PgSqlCliArgumentAttribute : CliArgumentAttribute<PgSqlProgramEnum> {
        public PgSqlCliArgumentAttribute(string argumentName) : base(argumentName) {
        }

        public PgSqlCliArgumentAttribute(string argumentName, PgSqlProgramEnum program) : base(argumentName, program) {
        }

        /// <summary>
        /// Options may be null, in which case they are passed to the builder as null.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> EnumerateCliArguments(object value, CliArgumentBuilderOptions<PgSqlProgramEnum>? options = null) => CliArgumentsBuilder.EnumerateCliArguments<PgSqlCliArgumentAttribute, PgSqlProgramEnum>(value, options);
    }
}
