using System;
using System.IO;
using Tortevik.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Common;

public static class ISqlBakAppExtension
{
    /// <summary>
    /// Gets the default working folder path to the current user.
    /// </summary>
    /// <param name="value">The SqlBak application.</param>
    /// <returns>Returns the default working folder path.</returns>
    public static string GetDefaultWorkingFolder(this ISqlBakApp value)
    {
        // The working folder sits under the temp home, for example "<temp home>/work" on either
        // platform.
        return Path.Combine(value.GetDefaultTempHomeFolderPath(), "work");
    }

    /// <summary>
    /// Gets the default source temp folder path.
    /// </summary>
    /// <param name="value">The SqlBak application.</param>
    /// <param name="sourceType">The source type.</param>
    /// <returns>Returns the default source temp folder path.</returns>
    public static string GetDefaultTempSourceFolder(this ISqlBakApp value, SourceTypeEnum sourceType) =>
        Path.Combine(value.GetDefaultTempHomeFolderPath(), GetSubfolderName(sourceType));

    /// <summary>
    /// Gets the default temp home folder path to the current user.
    /// </summary>
    /// <param name="value">The SqlBak application.</param>
    /// <returns>Returns the default temp home folder path.</returns>
    /// <exception cref="PlatformNotSupportedException">Thrown when the operating system is not supported.</exception>
    private static string GetDefaultTempHomeFolderPath(this ISqlBakApp value)
    {
        string result;
        if (OperatingSystem.IsWindows())
        {
            result = Path.Combine(Path.GetTempPath(), value.ProductFolderName);
        }
        else if (OperatingSystem.IsLinux())
        {
            result = Path.Combine("var", "tmp", value.ProductFolderName);
            // Path.Combine returns the relative "var/tmp/<product>", so the separator is prefixed
            // to make it the absolute "/var/tmp/<product>". Without it the path would resolve
            // against the current directory.
            if (!result.StartsWith(Path.DirectorySeparatorChar))
                result = Path.DirectorySeparatorChar + result;       
        }
        else
        {
            // Only Windows and Linux are handled. On any other OS every public getter that reaches
            // this method throws.
            throw new PlatformNotSupportedException();
        }
        return result;
    }

    /// <summary>
    /// Gets the default log folder path to the current user.
    /// </summary>
    /// <param name="value">The SqlBak application.</param>
    /// <returns>Returns the default log folder path.</returns>
    public static string GetDefaultLogFolderPath(this ISqlBakApp value) =>
        value.GetDefaultLogHomeFolderPath();

    /// <summary>
    /// Silent logs go to a ".int" subfolder of the log home, for example
    /// "/var/log/&lt;product&gt;/.int" on Linux.
    /// </summary>
    public static string GetDefaultLogSilentFolderPath(this ISqlBakApp value) =>
        Path.Combine(value.GetDefaultLogHomeFolderPath(), ".int");

    /// <summary>
    /// Gets the home default log folder path to the all user.
    /// </summary>
    /// <param name="value">The SqlBak application.</param>
    /// <returns>Returns the default log home folder path.</returns>
    private static string GetDefaultLogHomeFolderPath(this ISqlBakApp value)
    {
        string result;
        if (OperatingSystem.IsWindows())
        {
            // On Windows the logs sit under the per-product temp home, "<temp>\<product>\log", not
            // in a separate system log location.
            result = Path.Combine(value.GetDefaultTempHomeFolderPath(), "log");
        }
        else if (OperatingSystem.IsLinux())
        {
            result = Path.Combine("var", "log", value.ProductFolderName);
            // The leading separator is added here for the same reason as in the temp home, which
            // gives "/var/log/<product>".
            if (!result.StartsWith(Path.DirectorySeparatorChar))
                result = Path.DirectorySeparatorChar + result;
        }
        else
        {
            throw new PlatformNotSupportedException();
        }
        return result;
    }

    internal static string GetSubfolderName(SourceTypeEnum sourceType)
    {
        // Each supported source maps to a fixed lowercase folder name. Any other value throws a
        // DevException that wraps an ArgumentOutOfRangeException.
        return sourceType switch
        {
            SourceTypeEnum.MsSql => "mssql",
            SourceTypeEnum.MySql => "mysql",
            SourceTypeEnum.PgSql => "pgsql",
            _ => throw new DevException(
                $"Can't get subfolder for the {sourceType} source type.",
                new ArgumentOutOfRangeException(
                    paramName: nameof(sourceType),
                    actualValue: sourceType,
                    message: "The source type is not supported."))
        };
    }
}
