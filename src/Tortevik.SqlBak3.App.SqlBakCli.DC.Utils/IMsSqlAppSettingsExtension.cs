/*
 * Maps the MS SQL backup folder setting between the contract and IMsSqlAppSettings, using a
 * private implementation with an init-only property.
 */
using Tortevik.SqlBak3.App.Source.MsSql;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;

internal static class IMsSqlAppSettingsExtension
{
    /// <summary>
    /// A null contract is read as a new default one, so its default BackupFolder is used.
    /// </summary>
    public static IMsSqlAppSettings FromDc(this App.MsSqlAppSettingsDc value) => new MsSqlAppSettings()
    {
        BackupFolder = (value ?? new()).BackupFolder,
    };

    public static App.MsSqlAppSettingsDc ToDc(this IMsSqlAppSettings value) => new()
    {
        BackupFolder = value.BackupFolder,
    };

    private class MsSqlAppSettings : IMsSqlAppSettings
    {
        public string BackupFolder { get; init; }
    }
}
