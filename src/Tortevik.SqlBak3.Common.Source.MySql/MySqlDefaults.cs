/*
 * Holds fixed defaults for MySQL connections and backups, plus a table pairing MySQL character set
 * names with .NET encoding names. The connection constants cover authentication method, timeouts,
 * host, port, packet size and character set. The nested Backup class holds dump options, some of
 * which have no fixed value and return null.
 */
using System.Collections.Generic;

namespace Tortevik.SqlBak3.Common.Source.MySql
{
    public static class MySqlDefaults
    {
        public const MySqlConnectionAuthEnum AuthMethod = MySqlConnectionAuthEnum.TemporaryFile;
        public const int ConnectTimeout = 15;
        public const int CommandTimeout = 30;
        public const string Host = "localhost";
        public const int Port = 3306;
        /// <summary>
        /// Equals 16 * 1024 * 1024, that is 2^24.
        /// </summary>
        public const int MaxPacketSize = 16_777_216;
        public const string DefaultCharacterSet = "utf8mb4";

        /// <summary>
        /// A null .NET name marks a MySQL set with no paired encoding. Several MySQL names share
        /// one .NET name, such as cp932 and sjis, or utf8, utf8mb3 and the default, so a lookup
        /// from .NET name back to MySQL name has no single answer.
        /// </summary>
        public static IEnumerable<(string? MySqlCharSet, string? DotNetCharSet)> EnumerateCharSets()
        {
            yield return ("armscii8", null);
            yield return ("ascii", "ascii");
            yield return ("big5", "big5");
            yield return ("binary", null);
            yield return ("cp1250", "windows-1250");
            yield return ("cp1251", "windows-1251");
            yield return ("cp1256", "windows-1256");
            yield return ("cp1257", "windows-1257");
            yield return ("cp850", "ibm850");
            yield return ("cp852", "ibm852");
            yield return ("cp866", "cp866");
            yield return ("cp932", "shift_jis");
            yield return ("dec8", null);
            yield return ("eucjpms", "EUC-JP");
            yield return ("euckr", null);
            yield return ("gb18030", null);
            yield return ("gb2312", "gb2312");
            yield return ("gbk", null);
            yield return ("geostd8", null);
            yield return ("greek", "iso-8859-7");
            yield return ("hebrew", "iso-8859-8");
            yield return ("hp8", null);
            yield return ("keybcs2", null);
            yield return ("koi8r", "koi8-r");
            yield return ("koi8u", "koi8-u");
            yield return ("latin1", "iso-8859-1");
            yield return ("latin2", "iso-8859-2");
            yield return ("latin5", "iso-8859-9");
            yield return ("latin7", "iso-8859-13");
            yield return ("macce", "x-mac-ce");
            yield return ("macroman", null);
            yield return ("sjis", "shift_jis");
            yield return ("swe7", null);
            yield return ("tis620", null);
            yield return ("ucs2", null);            // Universal Character Set, 2 bytes, big endian
            yield return ("ujis", "euc-jp");
            yield return ("utf16", "utf-16BE");
            yield return ("utf16le", null);
            yield return ("utf32", "utf-32BE");
            yield return ("utf8", "utf-8");
            yield return ("utf8mb3", "utf-8");
            // Uses the constant so the default set stays in the table if it is changed.
            yield return (DefaultCharacterSet, "utf-8");
        }

        public static class Backup
        {
            public const bool IncludeEvents = true;
            /// <summary>
            /// This is a property rather than a const because a const cannot be of type bool?; null
            /// means no default is set.
            /// </summary>
            public static bool? IncludeColumnStatistics => null;
            public const bool WriteHexAsBlob = true;
            public const bool LockTables = false;
            public const bool UseSingleTransaction = true;

            /// <summary>
            /// Null here, unlike the outer DefaultCharacterSet constant.
            /// </summary>
            public static string? DefaultCharacterSet => null;
        }
    }
}
