/*
 * Marks the config command as needing sudo on Linux. Resolves the log folder (the configured one
 * or, through NotNullOrWhiteSpace, the app's default) via the path resolver and creates it when it
 * is absent.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

internal partial class ConfigCommand
{
    /// <inheritdoc />
    public override bool NeedSudo => OperatingSystem.IsLinux();

    private static string InitLogFolder(SqlBakCliApp app, ILogger? logger)
    {
        var logFolder = app.GetPathResolver().ResolvePath(
            app.LoggingSettings.Folder.NotNullOrWhiteSpace(app.GetDefaultLogFolderPath())!);

        if (!Directory.Exists(logFolder))
        {
            logger?.LogInformation("Creating log folder: \"{logFolder}\".", logFolder);

            Directory.CreateDirectory(logFolder);
        }

        return logFolder;
    }
}
