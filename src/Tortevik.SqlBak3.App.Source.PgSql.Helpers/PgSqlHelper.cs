/*
 * Collects PostgreSQL naming and escaping helpers. It classifies databases as system or custom by
 * name, escapes values for a program's command line using a per-platform and per-program table of
 * character replacements, and escapes or unescapes object names written to files with backslash
 * rules. On the console side, EnumerateConsoleEscapeStrings feeds EscapeConsoleArgumentValue, and
 * QuoteConsoleObjectName wraps its result. On the file side, EscapeObjectNameFile and
 * UnescapeObjectNameFile form a pair.
 */
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.App.Source.PgSql.Cli;
using Tortevik.SqlBak3.Common.Source.PgSql;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Tortevik.SqlBak3.App.Source.PgSql.Helpers
{
    /// <summary>
    ///  Предоставляет вспомогательные методы для работы с PgSql.
    /// </summary>
    static partial class PgSqlHelper
    {
        internal const string PostgresDatabaseName = "postgres";
        internal const string Template0DatabaseName = "template0";
        internal const string Template1DatabaseName = "template1";

        /// <summary>
        /// A single quote: file escaping prefixes it with a backslash, and unescaping restores it.
        /// </summary>
        private const string EscapedStringFile1 = @"'";
        /// <summary>
        /// Two backslashes, the escaped file form of one backslash.
        /// </summary>
        private const string EscapedStringFile2 = @"\\";

        [Tortevik.Common.Annotations.NotNull]
        internal static IEnumerable<string> EnumerateTemplateDatabases() {
            // Yields template0 then template1; postgres is not included here, although
            // GetObjectTypeByName also treats it as a system database.
            yield return Template0DatabaseName;
            yield return Template1DatabaseName;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive: only postgres, template0 and template1 are
        /// system databases, and any other name, including an empty one, is custom.
        /// </summary>
        internal static SourceObjectTypeEnum GetObjectTypeByName(string name) {
            return name switch {
                PostgresDatabaseName or Template0DatabaseName or Template1DatabaseName => SourceObjectTypeEnum.PgSql_System,
                _ => SourceObjectTypeEnum.PgSql_Custom,
            };
        }

        /// <summary>
        /// Экранирует файл пути для аргумента программы.
        /// </summary>
        /// <param name="filePath">Путь к файлу.</param>
        /// <param name="pgSqlProgram">Программа PostgreSQL.</param>
        /// <returns>Экранированный путь к файлу.</returns>
        internal static string EscapeSourceFilePathArgumentValue(string filePath, PgSqlProgramEnum pgSqlProgram) {
            // Delegates unchanged to the console variant.
            return EscapeConsoleFilePathArgumentValue(filePath, pgSqlProgram);
        }

        /// <summary>
        /// Экранирует файл пути для аргумента консоли.
        /// </summary>
        /// <param name="filePath">Путь к файлу.</param>
        /// <param name="pgSqlProgram">Программа PostgreSQL.</param>
        /// <returns>Экранированный путь к файлу.</returns>
        internal static string EscapeConsoleFilePathArgumentValue(string filePath, PgSqlProgramEnum pgSqlProgram) {
            // Both directory separator characters are excluded, so they are always copied
            // unchanged. isObjectName is false, so for psql a double quote becomes \" rather than
            // the doubled form.
            return EscapeConsoleArgumentValue(filePath, pgSqlProgram, false, System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Экранирует значение аргумента консоли.
        /// </summary>
        /// <param name="str">Строка, которую нужно экранировать.</param>
        /// <param name="pgSqlProgram">Программа PostgreSQL.</param>
        /// <param name="isObjectName">Является ли аргумент именем объекта.</param>
        /// <param name="excludeChars">Символы, которые не нужно экранировать</param>
        /// <returns>Экранированная строка.</returns>
        internal static string EscapeConsoleArgumentValue(string str, PgSqlProgramEnum pgSqlProgram, bool isObjectName, params char[] excludeChars) {
            var escapeStrings = EnumerateConsoleEscapeStrings(pgSqlProgram, isObjectName).ToArray();

            // When no character of str appears in the table, str is returned as it is, without
            // building a new string.
            bool hasEscapeChars = escapeStrings.Select(x => x.Item1).Intersect(str).Any();
            if (!hasEscapeChars) {
                return str;
            }

            var resultBuilder = new StringBuilder();
            foreach (char curChar in str) {
                // Excluded characters take precedence over the table.
                if (excludeChars.Contains(curChar)) {
                    resultBuilder.Append(curChar);
                    continue;
                }

                // When a character has no entry, FirstOrDefault yields null and the character is
                // copied unchanged. For example, for psql on Linux, a'$b becomes a''\$b.
                var escapeChars = escapeStrings.Where(x => x.Item1 == curChar).Select(x => x.Item2).FirstOrDefault();
                if (escapeChars == null) {
                    resultBuilder.Append(curChar);
                    continue;
                }

                resultBuilder.Append(escapeChars);
            }

            return resultBuilder.ToString();
        }

        [Tortevik.Common.Annotations.NotNull]
        private static IEnumerable<(char, string)> EnumerateConsoleEscapeStrings(PgSqlProgramEnum pgSqlProgram, bool isObjectName) {
            // On Linux, backtick and dollar get a backslash, since shells expand them inside
            // double quotes; other systems add no shell entries.
            if (OperatingSystem.IsLinux()) {
                yield return ('`', @"\`");
                yield return ('$', @"\$");
            }

            // Only psql adds quote rules; for pg_dump or None only the Linux pairs apply, so on
            // other systems the table is empty and every value passes through unchanged.
            switch (pgSqlProgram as PgSqlProgramEnum?) {
                case PgSqlProgramEnum.PgSql: {
                    yield return ('\'', "''");
                    // Inside an object name a double quote becomes \"\", the SQL doubling of an
                    // identifier quote; otherwise it becomes a single \".
                    yield return ('\"', isObjectName ? @"\""\""" : @"\""");
                    break;
                }
            }
        }

        internal static string QuoteConsoleObjectName(string name) {
            // Wraps the name in backslash-escaped double quotes; for example, db becomes \"db\".
            return $@"\""{name}\""";
        }

        /// <summary>
        /// Экранирует имя объекта в файле pgsql.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal static string EscapeObjectNameFile(string name) {
            // For example, O'B\x becomes O'B\\x after the first step and O\'B\\x after the second.
            return name.Replace(@"\", EscapedStringFile2) // NOTE: сначала экранируем экранирующий символ
                       .Replace(EscapedStringFile1, @"\'");
        }

        internal static string? UnescapeObjectNameFile(string? name) {
            // A null name gives null; an empty name comes back empty, since neither pattern
            // matches.
            if (name == null) {
                return null;
            }

            var result = name;
            // The patterns run in the order GetUnescapeRegexPairs yields them, \' first and then
            // \\. For example, O\'B\\x goes back to O'B\x.
            foreach (var (regex, unescapedString) in GetUnescapeRegexPairs()) {
                result = regex.Replace(result, unescapedString);
            }

            return result;
        }

        /// <summary>
        /// Matches a backslash followed by a single quote.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex(@"\\'")]
        private static partial System.Text.RegularExpressions.Regex GetEscapedChar1Regex();

        /// <summary>
        /// Matches two consecutive backslashes.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex(@"\\\\")]
        private static partial System.Text.RegularExpressions.Regex GetEscapedChar2Regex();

        [Tortevik.Common.Annotations.NotNull]
        internal static IEnumerable<(System.Text.RegularExpressions.Regex, string)> GetUnescapeRegexPairs() {
            yield return (GetEscapedChar1Regex(), EscapedStringFile1);
            yield return (GetEscapedChar2Regex(), @"\");
        }
    }
}
