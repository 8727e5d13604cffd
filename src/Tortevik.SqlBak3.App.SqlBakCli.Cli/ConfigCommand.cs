/*
 * Runs the `config` command for a target user. It resolves that user's app settings file and
 * either loads it or starts an empty configuration. It then makes sure the temp, log and
 * per-engine backup folders exist and, on Linux, sets their group ownership and permissions
 * through shell commands. Finally it saves the settings, hands the config directory to the user,
 * and prints status messages. Windows gets no extra steps, and any other platform throws
 * PlatformNotSupportedException after the folders have already been created.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.Cli.Common;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.Utils.Shell;
using Tortevik.SqlBak3.Common;
using Tortevik.SqlBak3.Common.Source;
using System.Globalization;
using Tortevik.SqlBak3.App.Utils;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli;

[CliCommand("config", HelpIndex = 3,
    ResourceType = typeof(CliStrings),
    Converter = typeof(ConfigCommandConverter))]
internal partial class ConfigCommand : AbstractCliCommand
{
    /// <summary>
    /// Each Process method builds one sequence of shell commands and passes it to
    /// CommandHandler.Linux.ExecuteCommandAsync in a single CommandInfo.
    /// </summary>
    [SupportedOSPlatform("linux")]
    private static class Linux
    {
        /// <summary>
        /// Shared group that the target user and the mssql account join, so both can work in the
        /// folders it owns.
        /// </summary>
        private const string LinuxUserGroupName = "sqlbak-cli";
        private const string LinuxMsSqlUserGroupName = "mssql";
        private const string LinuxMsSqlUserName = "mssql";

        internal static Task ProcessForTemporaryFolder(string tempFolder, string userName, ILogger logger,
            CancellationToken cancellationToken = default)
        {
            return CommandHandler.Linux.ExecuteCommandAsync(
                new CommandInfo(EnumerateCommandsForPrivateFolder(tempFolder, userName), true),
                new CommandContext(logger), cancellationToken);
        }

        internal static async Task ProcessForLogFolder(string logFolder, ILogger logger,
            CancellationToken cancellationToken = default)
        {
            await CommandHandler.Linux.ExecuteCommandAsync(
                    new CommandInfo(EnumerateCommandsForLogFolder(logFolder), true),
                    new CommandContext(logger), cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// When the mssql group is missing, nothing is run and the folder keeps its current owner
        /// and mode.
        /// </summary>
        internal static async Task ProcessForMsSqlFolder(string backupFolder, ILogger logger,
            CancellationToken cancellationToken = default)
        {
            var isMsSqlUserGroupExist = await CommandHandler.Linux
                .IsGroupExistAsync(LinuxMsSqlUserGroupName, logger, cancellationToken)
                .ConfigureAwait(false);

            if (isMsSqlUserGroupExist)
            {
                await CommandHandler.Linux.ExecuteCommandAsync(
                        new CommandInfo(EnumerateCommandsForMsSqlFolder(backupFolder), true),
                        new CommandContext(logger), cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses the same command set as the temp folder: the target user owns the folder and the
        /// shared group gets access.
        /// </summary>
        internal static Task ProcessForMySqlFolder(string backupFolder, string userName, ILogger logger,
            CancellationToken cancellationToken = default)
        {
            return CommandHandler.Linux.ExecuteCommandAsync(
                new CommandInfo(EnumerateCommandsForPrivateFolder(backupFolder, userName), true),
                new CommandContext(logger), cancellationToken);
        }

        /// <summary>
        /// Identical to the MySQL case, applied to the PostgreSQL backup folder.
        /// </summary>
        internal static Task ProcessForPgSqlFolder(string backupFolder, string userName, ILogger logger,
            CancellationToken cancellationToken = default)
        {
            return CommandHandler.Linux.ExecuteCommandAsync(
                new CommandInfo(EnumerateCommandsForPrivateFolder(backupFolder, userName), true),
                new CommandContext(logger), cancellationToken);
        }

        /// <summary>
        /// Because this is an iterator, the IsCommandExist check and its exception run only when
        /// ExecuteCommandAsync starts enumerating, not when this method is called.
        /// </summary>
        private static IEnumerable<string> EnumerateCommandsForPrivateFolder(string tempFolder, string userName)
        {
            if (!CommandHandler.Linux.IsCommandExist(EnumeratePossibleCommandsToAddGroup(), out var addGroupCommand))
            {
                throw new InvalidOperationException("Can't find a command to add a user group.");
            }

            // The group is added only when getent fails to find it, so running config again does
            // not try to create the group twice.
            yield return $"getent group {LinuxUserGroupName} || {addGroupCommand} {LinuxUserGroupName}";
            yield return $"usermod -a -G {LinuxUserGroupName} {QuoteForShell(userName)}";
            // Ownership is set before the chmod steps. g+s makes new entries inherit the shared
            // group, and o-rwx then removes all access for other users.
            yield return $"chown -R {QuoteForShell(userName)}:{LinuxUserGroupName} {QuoteForShell(tempFolder)}";
            yield return $"chmod g+srwx {QuoteForShell(tempFolder)}";
            yield return $"chmod o-rwx {QuoteForShell(tempFolder)}";
        }

        /// <summary>
        /// Only the group is changed, so the log folder keeps its owner and the permissions for
        /// others are left as they are.
        /// </summary>
        private static IEnumerable<string> EnumerateCommandsForLogFolder(string logFolder)
        {
            yield return $"chown -R :{LinuxUserGroupName} {QuoteForShell(logFolder)}";
            yield return $"chmod g+srwx {QuoteForShell(logFolder)}";
        }

        private static IEnumerable<string> EnumerateCommandsForMsSqlFolder(string backupFolder)
        {
            // The mssql account joins the shared group and becomes owner, so both it and group
            // members can write backups there.
            yield return $"usermod -a -G {LinuxUserGroupName} {LinuxMsSqlUserName}";
            yield return $"chown -R {LinuxMsSqlUserName}:{LinuxUserGroupName} {QuoteForShell(backupFolder)}";
            yield return $"chmod g+srwx {QuoteForShell(backupFolder)}";
            yield return $"chmod o-rwx {QuoteForShell(backupFolder)}";
        }

        /// <summary>
        /// Candidate group-creation tools handed to IsCommandExist, with addgroup listed before
        /// groupadd.
        /// </summary>
        private static IEnumerable<string> EnumeratePossibleCommandsToAddGroup()
        {
            yield return "addgroup";
            yield return "groupadd";
        }
    }

    [CliArgument(new[] { "user", "u" }, IsRequired = false, ResourceType = typeof(CliStrings),
        Converter = typeof(UserNameArgConverter),
        DisplayName = nameof(CliStrings.Config_Arg_User_DisplayName))]
    public string? UserName { get; set; }

    /// <summary>
    /// When Reset is true, an existing settings file is ignored and an empty configuration replaces
    /// it on save.
    /// </summary>
    [CliArgument(new[] { "reset", "r" }, IsRequired = false, IsHidden = true, DefaultValue = "true",
        ValueParserType = typeof(BooleanSwitchArgumentValueParser))]
    public bool? Reset { get; set; }

    /// <summary>
    /// Only an explicit true prints the saved-config message; null and false suppress it.
    /// </summary>
    [CliArgument(new[] { "output-info", "oi" }, IsRequired = false, IsHidden = true, DefaultValue = "true",
        ValueParserType = typeof(BooleanSwitchArgumentValueParser))]
    public bool? OutputInfo { get; set; }

    protected override async Task<int> DoRunAsync(IServiceProvider serviceProvider,
        CancellationToken cancellationToken)
    {
        var logger = serviceProvider.GetService<ILogger<ConfigCommand>>();

        // An explicit --user value is used unless NotNullOrWhiteSpace substitutes the name from
        // CommandHandler.GetUserName().
        var userName = UserName.NotNullOrWhiteSpace(CommandHandler.GetUserName());

        var appSettingsFilePath = (await SqlBakCliApp.BuildAppSettingsFilePathAsync(userName, logger, cancellationToken)
                                      .ConfigureAwait(false))
                                  ?? throw new DevException("Can't get path to the app settings file.");

        // Reset != true covers both null and false. For example, with Reset null and the file
        // present, the file is loaded; with Reset true, an empty app is created even if the file
        // exists.
        var app = (Reset != true && File.Exists(appSettingsFilePath))
            ? await SqlBakCliApp.LoadFromJsonFileAsync(appSettingsFilePath, logger, cancellationToken)
                .ConfigureAwait(false)
            : await SqlBakCliApp.CreateEmptyAsync(appSettingsFilePath, logger, cancellationToken)
                .ConfigureAwait(false);

        // Folders are resolved and created before the platform check, so the later steps receive
        // absolute paths that already exist.
        var tempFolder = InitTempFolder(app, logger);
        var logFolder = InitLogFolder(app, logger);
        var msSqlBackupFolder = InitMsSqlBackupFolder(app, logger);
        var mySqlBackupFolder = InitMySqlBackupFolder(app, logger);
        var pgSqlBackupFolder = InitPgSqlBackupFolder(app, logger);

        if (OperatingSystem.IsWindows())
        {
            // No specific settings for Windows yet.
        }
        else if (OperatingSystem.IsLinux())
        {
            await Linux.ProcessForTemporaryFolder(tempFolder, userName, logger, cancellationToken)
                .ConfigureAwait(false);

            await Linux.ProcessForLogFolder(logFolder, logger, cancellationToken).ConfigureAwait(false);

            await Linux.ProcessForMsSqlFolder(msSqlBackupFolder, logger, cancellationToken).ConfigureAwait(false);

            await Linux.ProcessForMySqlFolder(mySqlBackupFolder, userName, logger, cancellationToken)
                .ConfigureAwait(false);

            await Linux.ProcessForPgSqlFolder(pgSqlBackupFolder, userName, logger, cancellationToken)
                .ConfigureAwait(false);
        }
        else
        {
            throw new PlatformNotSupportedException();
        }

        // Saving before the Linux chown means a newly written settings file is included in the
        // recursive ownership change.
        await app.SaveToJsonFileAsync(cancellationToken).ConfigureAwait(false);

        if (OperatingSystem.IsWindows())
        {
            // No specific settings for Windows yet.
        }
        else if (OperatingSystem.IsLinux())
        {
            // Changing the rights to the directory with the configs.
            var appGroupName =
                await CommandHandler.Linux.GetPrimaryUserGroupAsync(userName, logger, cancellationToken)
                    .ConfigureAwait(false);

            // GetDirectoryName returns null for a root path, and that case is reported as a
            // DevException.
            var appConfigDirPath = Path.GetDirectoryName(appSettingsFilePath)
                                   ?? throw new DevException(
                                       "Can't get path to the folder with the app settings file.");

            // Gives the whole config directory, recursively, to the target user and that user's
            // primary group.
            await CommandHandler.Linux.ExecuteCommandAsync(
                new CommandInfo(
                    $"chown -R {QuoteForShell(userName)}:{QuoteForShell(appGroupName)} {QuoteForShell(appConfigDirPath)}",
                    true),
                new CommandContext(logger),
                cancellationToken).ConfigureAwait(false);
        }
        else
        {
            throw new PlatformNotSupportedException();
        }

        if (OutputInfo == true)
        {
            await Console.Out.WriteLineAsync(
                    string.Format(CultureInfo.CurrentCulture, CliStrings.Config_AppConfigSaved_Msg2,
                        app.ProductName, appSettingsFilePath), cancellationToken)
                .ConfigureAwait(false);
        }

        // Printed on every Linux run regardless of OutputInfo, because group membership added by
        // usermod applies only to new login sessions.
        if (OperatingSystem.IsLinux())
        {
            await Console.Out.WriteLineAsync(
                string.Format(CultureInfo.CurrentCulture,
                    CliStrings.Config_MayNeedReloginUser_Msg1, userName), cancellationToken).ConfigureAwait(false);
        }

        return 0;
    }

    /// <summary>
    /// Wraps the value in double quotes and escapes the characters the shell still interprets
    /// inside them. Backslash is escaped first so the backslashes added later are not doubled. For
    /// example, a$b"c becomes "a\$b\"c". A null value gives an empty quoted string.
    /// </summary>
    private static string QuoteForShell(string? value)
    {
        var escaped = (value ?? string.Empty)
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("$", "\\$")
            .Replace("`", "\\`");

        return "\"" + escaped + "\"";
    }

    private static string InitTempFolder(SqlBakCliApp app, ILogger? logger)
    {
        // The configured temp path is passed through the app's path resolver, and the resolved
        // form is what gets created and later chowned.
        var tempFolder = app.GetPathResolver().ResolvePath(app.GetTempFolderPath());

        if (!Directory.Exists(tempFolder))
        {
            logger?.LogInformation("Creating temporary folder: \"{tempFolder}\".", tempFolder);

            // CreateDirectory also creates any missing parent directories.
            Directory.CreateDirectory(tempFolder);
        }

        return tempFolder;
    }

    private static string InitMsSqlBackupFolder(SqlBakCliApp app, ILogger? logger)
    {
        // The configured BackupFolder is used unless NotNullOrWhiteSpace substitutes the default
        // MsSql folder; the result is then resolved like the temp folder.
        var msSqlBackupFolder = app.GetPathResolver().ResolvePath(
            app.MsSqlSettings.BackupFolder.NotNullOrWhiteSpace(app.GetDefaultTempSourceFolder(SourceTypeEnum.MsSql)));

        if (!Directory.Exists(msSqlBackupFolder))
        {
            logger?.LogInformation("Creating MS SQL backup folder: \"{msSqlBackupFolder}\".", msSqlBackupFolder);

            Directory.CreateDirectory(msSqlBackupFolder);
        }

        return msSqlBackupFolder;
    }

    private static string InitMySqlBackupFolder(SqlBakCliApp app, ILogger? logger)
    {
        // Same pattern as the MS SQL folder, with the MySQL settings and the MySql default.
        var mySqlBackupFolder = app.GetPathResolver().ResolvePath(
            app.MySqlSettings.BackupFolder.NotNullOrWhiteSpace(
                app.GetDefaultTempSourceFolder(SourceTypeEnum.MySql)));

        if (!Directory.Exists(mySqlBackupFolder))
        {
            logger?.LogInformation("Creating MySQL backup folder: \"{mySqlBackupFolder}\".",
                mySqlBackupFolder);

            Directory.CreateDirectory(mySqlBackupFolder);
        }

        return mySqlBackupFolder;
    }

    private static string InitPgSqlBackupFolder(SqlBakCliApp app, ILogger? logger)
    {
        // Same pattern again, with the PostgreSQL settings and the PgSql default.
        var pgSqlBackupFolder = app.GetPathResolver().ResolvePath(
            app.PgSqlSettings.BackupFolder.NotNullOrWhiteSpace(
                app.GetDefaultTempSourceFolder(SourceTypeEnum.PgSql)));

        if (!Directory.Exists(pgSqlBackupFolder))
        {
            logger?.LogInformation("Creating PostgreSQL backup folder: \"{pgSqlBackupFolder}\".",
                pgSqlBackupFolder);

            Directory.CreateDirectory(pgSqlBackupFolder);
        }

        return pgSqlBackupFolder;
    }
}
