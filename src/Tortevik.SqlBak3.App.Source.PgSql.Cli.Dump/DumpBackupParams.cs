/*
 * Describes the options for dumping one database. Each attributed property becomes a command-line
 * argument when EnumerateCliArguments hands the object to CliArgumentsBuilder with PgDump as the
 * target program.
 */
using Tortevik.SqlBak3.App.Utils.Cli;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Dump {
    class DumpBackupParams {
        public DumpBackupParams() {
        }

        public DumpBackupParams(PgSqlDatabaseBackupParams backupParams) {
        }

        public required PgSqlDatabase Database { get; init; }
        public required string BackupFolder { get; init; }

        [PgSqlCliArgument("format")]
        public string Format => "plain";

        /// <summary>
        /// Clean, Create and IfExists have a declared DefaultValue of false, but their getters
        /// return true unconditionally.
        /// </summary>
        [PgSqlCliArgument("clean", DefaultValue = false)]
        public bool Clean => true;

        [PgSqlCliArgument("create", DefaultValue = false)]
        public bool Create => true; // NOTE: создает базу данных

        [PgSqlCliArgument("if-exists", DefaultValue = false)]
        public bool IfExists => true;

        [PgSqlCliArgument("quote-all-identifiers", DefaultValue = false)]
        public bool QuoteAllIdentifiers => true; // the restore puts another database name between the quotes
    }

    static class DumpBackupParamsExt { 
        /// <summary>
        /// The caller's program version goes to the builder together with PgDump and EmptyBoolValue
        /// set to true.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<string> EnumerateCliArguments(this DumpBackupParams backupParams, System.Version programVersion) => CliArgumentsBuilder.EnumerateCliArguments<PgSqlCliArgumentAttribute, PgSqlProgramEnum>(backupParams, new CliArgumentBuilderOptions<PgSqlProgramEnum>() { Program = PgSqlProgramEnum.PgDump, ProgramVersion = programVersion, EmptyBoolValue = true });
    }
}
