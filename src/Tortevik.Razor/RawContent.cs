namespace Tortevik.Razor;

/// <summary>
/// Content that a template writes as it is, without HTML encoding.
/// </summary>
public class RawContent(object value)
{
    public object Value { get; } = value;

    public override string ToString() => Value?.ToString();
}
