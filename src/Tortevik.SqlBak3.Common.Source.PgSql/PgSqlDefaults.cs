using System.Collections.Generic;

namespace Tortevik.SqlBak3.Common.Source.PgSql
{
    /// <summary>
    /// Default settings for PostgreSQL sources.
    /// </summary>
    public static class PgSqlDefaults
    {
        /// <summary>
        /// PostgreSQL client encodings and the .NET encodings that read them (null where .NET has none).
        /// </summary>
        public static IEnumerable<(string? PgName, string? WinName)> EnumerateCharSets()
        {
            // Names are PostgreSQL spellings, upper case with underscores. On .NET Core, code-page
            // names such as big5, johab or windows-1250 resolve only once
            // CodePagesEncodingProvider is registered.
            yield return ("BIG5", "big5");
            yield return ("EUC_CN", "gb2312");
            yield return ("EUC_JP", "euc-jp");
            yield return ("EUC_JIS_2004", null);
            yield return ("EUC_KR", "euc-kr");
            yield return ("EUC_TW", null);
            yield return ("GB18030", "gb18030");
            yield return ("GBK", "gbk");
            yield return ("ISO_8859_5", "iso-8859-5");
            yield return ("ISO_8859_6", "iso-8859-6");
            yield return ("ISO_8859_7", "iso-8859-7");
            yield return ("ISO_8859_8", "iso-8859-8");
            yield return ("JOHAB", "johab");
            yield return ("KOI8R", "koi8-r");
            yield return ("KOI8U", "koi8-u");
            yield return ("LATIN1", "iso-8859-1");
            yield return ("LATIN2", "iso-8859-2");
            yield return ("LATIN3", "iso-8859-3");
            yield return ("LATIN4", "iso-8859-4");
            // LATIN numbers differ from ISO 8859 part numbers: LATIN5 is 8859-9, LATIN7 is 8859-13
            // and LATIN9 is 8859-15, while ISO_8859_5 is Cyrillic.
            yield return ("LATIN5", "iso-8859-9");
            yield return ("LATIN6", null);
            yield return ("LATIN7", "iso-8859-13");
            yield return ("LATIN8", null);
            yield return ("LATIN9", "iso-8859-15");
            yield return ("LATIN10", null);
            yield return ("MULE_INTERNAL", null);
            yield return ("SJIS", "shift_jis");
            yield return ("SHIFT_JIS_2004", null);
            yield return ("SQL_ASCII", "us-ascii");
            // ks_c_5601-1987 is the .NET name of code page 949, which UHC uses.
            yield return ("UHC", "ks_c_5601-1987");
            yield return ("UTF8", "utf-8");
            yield return ("WIN866", "cp866");
            yield return ("WIN874", "windows-874");
            yield return ("WIN1250", "windows-1250");
            yield return ("WIN1251", "windows-1251");
            yield return ("WIN1252", "windows-1252");
            yield return ("WIN1253", "windows-1253");
            yield return ("WIN1254", "windows-1254");
            yield return ("WIN1255", "windows-1255");
            yield return ("WIN1256", "windows-1256");
            yield return ("WIN1257", "windows-1257");
            yield return ("WIN1258", "windows-1258");
        }
    }
}
