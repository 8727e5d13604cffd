/*
 * Maps logging settings between the command-line contract and the application interface, copying
 * Folder and Level in both directions.
 */
namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;

internal static class ILoggingSettingsExtension
{
    /// <summary>
    /// A null contract is replaced by a newly constructed one, so that contract's default Folder
    /// and Level are used.
    /// </summary>
    public static Tortevik.SqlBak3.App.Common.ILoggingSettings FromDc(this App.LoggingSettingsDc value) => FromDcImpl(value ?? new());

    private static Tortevik.SqlBak3.App.Common.ILoggingSettings FromDcImpl(this App.LoggingSettingsDc value) => new Tortevik.SqlBak3.App.Common.Settings.LoggingSettings()
    {
        Folder = value.Folder,
        Level = value.Level,
    };

    public static App.LoggingSettingsDc ToDc(this Tortevik.SqlBak3.App.Common.ILoggingSettings value) => new()
    {
        Folder = value.Folder,
        Level = value.Level,
    };
}
