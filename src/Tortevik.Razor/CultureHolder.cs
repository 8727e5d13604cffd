using System.Globalization;

namespace Tortevik.Razor;

/// <summary>
/// Sets the current culture and UI culture, and puts the previous ones back when disposed.
/// </summary>
public sealed class CultureHolder : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so these hold the cultures in effect
    /// before the switch.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
    private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;

    public CultureHolder(CultureInfo culture)
    {
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }

    /// <summary>
    /// Restores the cultures of the current thread or async flow; dispose it in the same flow that
    /// created it.
    /// </summary>
    public void Dispose()
    {
        CultureInfo.CurrentCulture = _culture;
        CultureInfo.CurrentUICulture = _uiCulture;
    }
}
