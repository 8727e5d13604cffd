using Tortevik.SqlBak3.App.Source.Common;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Tortevik.SqlBak3.App.Source.PgSql.Cli.Dump {
    partial class DumpDefsRegexs {
        /// <summary>
        /// These names must equal the named groups in the patterns below, or Groups[...] reads an
        /// empty value.
        /// </summary>
        public const string DatabaseNameRegexGroupName = "dbname";
        public const string CodePageNameRegexGroupName = "codepage";

        /// <summary>
        /// Order matters: UpdateDumpFileAsync rewrites only the first pattern in this sequence that
        /// matches a line.
        /// </summary>
        public static IEnumerable<Regex> EnumerateDatabaseRegexs() {
            yield return GetDropDatabaseRegex();
            yield return GetDatabaseInfoCommenctRegex();
            yield return GetCreateDatabaseRegex();
            yield return GetAlterDatabaseRegex();
            yield return GetCommentDatabaseRegex();
            yield return GetGrantDatabaseRegex();
            yield return GetUseDatabaseRegex();
        }

        /// <summary>
        /// Each name pattern has two branches. The quoted branch allows doubled quotes, so "a""b"
        /// captures a""b. The bare branch stops at whitespace, a quote or a semicolon.
        /// </summary>
        [GeneratedRegex(@"^DROP\s+DATABASE\s+(IF EXISTS\s+)?(""(?'dbname'(?:[^""]|"""")*)""|(?'dbname'[^\s"";]+));$", RegexOptions.IgnoreCase)]
        public static partial Regex GetDropDatabaseRegex();

        /// <summary>
        /// Matches a pg_dump header line such as "-- Name: db; Type: DATABASE; Schema: -; Owner:
        /// u".
        /// </summary>
        [GeneratedRegex(@"^--\s*Name:\s*(?'dbname'.*);\s+Type:\s*DATABASE;\s*Schema:\s*.*;\s+Owner:\s*.*$", RegexOptions.IgnoreCase)]
        public static partial Regex GetDatabaseInfoCommenctRegex();

        [GeneratedRegex(@"^CREATE\s+DATABASE\s+(""(?'dbname'(?:[^""]|"""")*)""|(?'dbname'[^\s"";]+)).*;$", RegexOptions.IgnoreCase)]
        public static partial Regex GetCreateDatabaseRegex();

        [GeneratedRegex(@"^ALTER\s+DATABASE\s+(""(?'dbname'(?:[^""]|"""")*)""|(?'dbname'[^\s"";]+)).*$", RegexOptions.IgnoreCase)]
        public static partial Regex GetAlterDatabaseRegex();

        [GeneratedRegex(@"^COMMENT\s+ON\s+DATABASE\s+(""(?'dbname'(?:[^""]|"""")*)""|(?'dbname'[^\s"";]+)).*$", RegexOptions.IgnoreCase)]
        public static partial Regex GetCommentDatabaseRegex();

        [GeneratedRegex(@"^(GRANT|REVOKE)\s+[\w\s,]+\s+ON\s+DATABASE\s+(""(?'dbname'(?:[^""]|"""")*)""|(?'dbname'[^\s"";]+)).*$", RegexOptions.IgnoreCase)]
        public static partial Regex GetGrantDatabaseRegex();

        /// <summary>
        /// Marks the start of a data block. The block ends at a line holding only "\.".
        /// </summary>
        [GeneratedRegex(@"^COPY\s+.*\s+FROM\s+stdin;$", RegexOptions.IgnoreCase)]
        public static partial Regex GetCopyFromStdinRegex();

        /// <summary>
        /// Accepts three forms: \connect -reuse-previous=on "dbname='x'", a double-quoted name, or
        /// a bare name.
        /// </summary>
        [GeneratedRegex(@"^\\connect\s+(-reuse-previous\s*=\s*on\s+""dbname\s*=\s*'(?'dbname'.*)'""|""(?'dbname'(?:[^""]|"""")*)""|(?'dbname'[^\s""]+))$", RegexOptions.IgnoreCase)]
        public static partial Regex GetUseDatabaseRegex();

        /// <summary>
        /// Captures the value between the single quotes of SET client_encoding = '...';.
        /// </summary>
        [GeneratedRegex(@"^SET\s+client_encoding\s*=\s*\'(?'codepage'.*)\'\s*;$", RegexOptions.IgnoreCase)]
        public static partial Regex GetCodePageNameRegex();
    }
}
