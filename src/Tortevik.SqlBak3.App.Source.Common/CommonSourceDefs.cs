/*
 * Builds the default folder for a source type's client binaries from the current platform and the
 * running assembly's directory; the class is marked obsolete as an error, so any code that uses it
 * will not compile.
 */
using System.Reflection;

namespace Tortevik.SqlBak3.App.Source.Common;

using System;
using System.IO;

/// <summary>
/// Provides methods for defining common source configurations. This class cannot be inherited.
/// </summary>
[Obsolete("Use SourceBinaryFolderSelector instead.", true)]
public static class CommonSourceDefs
{
    private const string SourceSubFolder = "Source";

    private const string MySqlSubFolder = "MySQL";
    private const string PgSqlSubFolder = "PostgreSQL";
    
    public static string GetDefaultSourceBinaryFolder(Tortevik.SqlBak3.Common.Source.SourceTypeEnum sourceType)
    {
        string? result;
        if (OperatingSystem.IsWindows())
        {
            // If the assembly location has no directory part, "." is used instead, so the result
            // becomes a relative path such as ./Source/MySQL.
            string? appFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Only MySql and PgSql get a folder; every other source type yields null.
            result = sourceType switch
            {
                Tortevik.SqlBak3.Common.Source.SourceTypeEnum.MySql => Path.Combine(appFolder ?? ".", SourceSubFolder, MySqlSubFolder),
                Tortevik.SqlBak3.Common.Source.SourceTypeEnum.PgSql => Path.Combine(appFolder ?? ".", SourceSubFolder,
                    PgSqlSubFolder),
                _ => null
            };
        }
        else if (OperatingSystem.IsLinux())
        {
            // Linux has no bundled folder, so callers get null there.
            result = null;
        }
        else
        {
            // Platforms other than Windows and Linux are rejected.
            throw new PlatformNotSupportedException();
        }

        return result;
    }
}
