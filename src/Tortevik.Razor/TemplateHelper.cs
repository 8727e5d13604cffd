/*
 * Helper that compiled templates use to mark values as raw content.
 */
namespace Tortevik.Razor;

public static class TemplateHelper
{
    public static object Raw(object value)
    {
        // Null stays null rather than being wrapped.
        return value == null ? null : new RawContent(value);
    }
}
