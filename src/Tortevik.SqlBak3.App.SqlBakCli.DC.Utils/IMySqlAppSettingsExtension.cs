/*
 * Maps the MySQL backup folder setting between the contract and IMySqlAppSettings, using a private
 * implementation with an init-only property.
 */
using Tortevik.SqlBak3.App.Source.MySql;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;

internal static class IMySqlAppSettingsExtension
{
    /// <summary>
    /// A null contract is read as a new default one, so its default BackupFolder is used.
    /// </summary>
    public static IMySqlAppSettings FromDc(this App.MySqlAppSettingsDc value) => new MySqlAppSettings()
    {
        BackupFolder = (value ?? new()).BackupFolder,
    };

    public static App.MySqlAppSettingsDc ToDc(this IMySqlAppSettings value) => new()
    {
        BackupFolder = value.BackupFolder,
    };

    private class MySqlAppSettings : IMySqlAppSettings
    {
        public string BackupFolder { get; init; }
    }
}
