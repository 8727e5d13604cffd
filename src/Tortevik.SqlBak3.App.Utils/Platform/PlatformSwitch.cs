namespace Tortevik.SqlBak3.App.Utils.Platform;

/// <summary>
/// Picks the value for the operating system the program runs on.
/// </summary>
public static class PlatformSwitch
{
	public static T GetValue<T>(T windows, T linux) => OperatingSystem.IsWindows() ? windows : linux;
}
