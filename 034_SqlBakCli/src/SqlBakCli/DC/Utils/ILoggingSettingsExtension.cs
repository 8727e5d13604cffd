namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Utils;

internal static class ILoggingSettingsExtension
{
    public static Common.ILoggingSettings FromDc(this App.LoggingSettingsDc value) => FromDcImpl(value ?? new());

    private static Common.ILoggingSettings FromDcImpl(this App.LoggingSettingsDc value) => new Common.Settings.LoggingSettings()
    {
        Folder = value.Folder,
        Level = value.Level,
    };

    public static App.LoggingSettingsDc ToDc(this Common.ILoggingSettings value) => new()
    {
        Folder = value.Folder,
        Level = value.Level,
    };
}
