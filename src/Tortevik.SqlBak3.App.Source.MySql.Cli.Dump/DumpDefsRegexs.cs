using System.Text.RegularExpressions;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Dump
{
    /// <remarks>
    /// .NET regular expression documentation:
    /// <see href="https://learn.microsoft.com/en-us/dotnet/standard/base-types/regular-expression-language-quick-reference" />
    /// </remarks>
    internal static partial class DumpDefsRegexs
    {
        /// <summary>
        /// Binary log file name regex group name.
        /// </summary>
        public const string BinaryLogFileRegexGroupName = "binlog";

        /// <summary>
        /// Binary log position regex group name.
        /// </summary>
        public const string BinaryLogPositionRegexGroupName = "logpos";

        /// <summary>
        /// Database name regex group name.
        /// </summary>
        public const string DatabaseNameRegexGroupName = "dbname";

        /// <summary>
        /// Code page name regex group name.
        /// </summary>
        public const string CodePageNameRegexGroupName = "codepage";

        /// <summary>
        /// Enumerates source database regular expressions.
        /// </summary>
        public static IEnumerable<Regex> EnumerateDatabaseRegexs()
        {
            // Only regexes that capture the dbname group are part of this sequence; the code page
            // and source log regexes are not. Each is anchored with ^ and has no Multiline option,
            // so it must be run against a single line. The host regex takes everything after
            // "Database:" to the end, so the example gives HELLO_2024_2_7_8_40_29_COMPLETE, with
            // any trailing spaces kept.
            yield return GetHostAndDatabaseRegex();

            // The name may be quoted by a backtick or a single quote, and the opening and closing
            // characters need not be the same.
            yield return GetCurrentDatabaseRegex();

            // There is no end anchor, so text after the semicolon is ignored; USE `db`; gives db.
            yield return GetUseDatabaseRegex();

            // \d+ accepts any version number in the conditional comment, such as 80001.
            yield return GetDropDatabaseRegex();

            // The optional group skips clauses such as IF NOT EXISTS before the quoted name, and
            // .* accepts options after it up to the semicolon.
            yield return GetCreateDatabaseRegex();

            // The pattern ends with $, so nothing may follow the closing quote.
            yield return GetDumpingEventsRegex();
        }

        /// <summary>
        /// Example: <c>-- Host: localhost    Database: HELLO_2024_2_7_8_40_29_COMPLETE</c>.
        /// </summary>
        [GeneratedRegex(@"^--\s*Host:.+Database:\s*(?'dbname'.+)$", RegexOptions.IgnoreCase)]
        public static partial Regex GetHostAndDatabaseRegex();

        /// <summary>
        /// Example: <c>-- Current Database: `hello_2024_2_7_8_48_32_complete`</c>.
        /// </summary>
        [GeneratedRegex(@"^--\s*Current\s+Database:\s*[`|'](?'dbname'.+)[`|']$", RegexOptions.IgnoreCase)]
        public static partial Regex GetCurrentDatabaseRegex();

        /// <summary>
        /// Example: <c>USE `hello_2024_2_7_8_48_32_complete`;</c>.
        /// </summary>
        [GeneratedRegex(@"^USE\s+`(?'dbname'.+)`;", RegexOptions.IgnoreCase)]
        public static partial Regex GetUseDatabaseRegex();

        /// <summary>
        /// Example: <c>/*!80001 DROP DATABASE IF EXISTS `hello_2024_2_7_8_48_32_complete`*/;</c>.
        /// </summary>
        [GeneratedRegex(@"^/\*!\d+\s+DROP\s+DATABASE\s+IF\s+EXISTS\s+`(?'dbname'.+)`\*/;", RegexOptions.IgnoreCase)]
        public static partial Regex GetDropDatabaseRegex();

        /// <summary>
        /// Example: <c>CREATE DATABASE `hello_2024_2_7_8_48_32_complete`;</c> or
        /// <c>/*!40000 CREATE DATABASE /*!32312 IF NOT EXISTS*/ `hello_2014_11_23_17_45_18_complete` /*!40100 DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci */ /*!80016 DEFAULT ENCRYPTION='N' */;</c>.
        /// </summary>
        [GeneratedRegex(@"^\s*CREATE\s+DATABASE\s+(.+\s+)?`(?'dbname'.+)`.*;", RegexOptions.IgnoreCase)]
        public static partial Regex GetCreateDatabaseRegex();

        /// <summary>
        /// Example: <c>-- Dumping events for database `hello_2024_2_7_8_48_32_complete`</c>.
        /// </summary>
        [GeneratedRegex(@"^--\s*Dumping\s+events\s+for\sdatabase\s*['|`](?'dbname'.+)['|`]$", RegexOptions.IgnoreCase)]
        public static partial Regex GetDumpingEventsRegex();

        /// <summary>
        /// Example: <c>/*!40101 SET NAMES utf8mb4 */;</c>.
        /// </summary>
        [GeneratedRegex(@"^/\*!\d+\s+SET NAMES\s(?'codepage'.+)\s\*/;$", RegexOptions.IgnoreCase)]
        public static partial Regex GetCodePageNameRegex();

        /// <summary>
        /// Example: <c>-- CHANGE REPLICATION SOURCE TO SOURCE_LOG_FILE='binlog.000012', SOURCE_LOG_POS=10786;</c>,
        /// <c>-- CHANGE REPLICATION SOURCE TO SOURCE_LOG_FILE='binlog.000012', SOURCE_LOG_POS=10786;</c>.
        /// </summary>
        [GeneratedRegex(@"^--\s*CHANGE\s*(?:REPLICATION\s*SOURCE|MASTER)\s*TO\s*(?:SOURCE|MASTER)_LOG_FILE='(?'binlog'.+)',\s*(?:SOURCE|MASTER)_LOG_POS=(?'logpos'\d+);$", RegexOptions.IgnoreCase)]
        public static partial Regex GetSourceLogFileRegex();
    }
}
