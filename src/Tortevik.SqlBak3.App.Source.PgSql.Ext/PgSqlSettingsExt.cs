/*
 * Derives a command timeout and a text encoding from PostgreSQL settings, falling back to fixed
 * defaults.
 */
using Tortevik.SqlBak3.Common.Source.PgSql;
using System;
using System.Linq;

namespace Tortevik.SqlBak3.App.Source.PgSql.Ext {
    static class PgSqlSettingsExt {
        /// <summary>
        /// A missing CommandTimeout means 30 seconds.
        /// </summary>
        internal static TimeSpan GetCommandTimeout(this IPgSqlSettings settings) => TimeSpan.FromSeconds(settings.CommandTimeout ?? 30);

        internal static System.Text.Encoding GetEncoding(this IPgSqlSettings settings) {
            if (settings.Encoding == null)
                return System.Console.OutputEncoding;

            // Looks the configured name up in the PgSqlDefaults char set pairs. An unmatched name
            // gives the default tuple and falls back to the console output encoding, as does a
            // match whose second item is null.
            var charSet = PgSqlDefaults.EnumerateCharSets().FirstOrDefault(x => x.Item1 == settings.Encoding);
            if (charSet == (default((string, string))))
                return System.Console.OutputEncoding;

            return charSet.Item2 == null ? System.Console.OutputEncoding : System.Text.Encoding.GetEncoding(charSet.Item2);
        }
    }
}
