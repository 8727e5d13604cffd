/*
 * Reads a numeric version out of the text stored in a PgSqlVersionRecord.
 */
using System;
using System.Text.RegularExpressions;

namespace Tortevik.SqlBak3.App.Source.PgSql.Data {
    static partial class PgSqlVersionRecordExt {
        internal static void Parse(this PgSqlVersionRecord record, out Version version) {
            // A null Version throws NullReferenceException, and text without a match throws
            // InvalidOperationException.
            var match = GetPostgreSqlVersionRegex().Match(record.Version ?? throw new NullReferenceException("Version is null."));
            if (!match.Success) throw new InvalidOperationException($"Can't read PostgreSQL version from the string: \"{record.Version}\".");

            version = new Version(match.Groups["version"].Value);
        }

        /// <summary>
        /// Matches "PostgreSQL", whitespace, then two or three dot-separated numbers, ignoring
        /// case; for example "PostgreSQL 15.4 on x86_64" yields 15.4.
        /// </summary>
        [GeneratedRegex(@"PostgreSQL\s+(?'version'\d+(?:\.\d+){1,2})", RegexOptions.IgnoreCase)]
        private static partial Regex GetPostgreSqlVersionRegex();
    }
}
