using System.Dynamic;

namespace Tortevik.Razor;

/// <summary>
/// A view bag that templates share while one message is rendered.
/// </summary>
public class DynamicViewBag : DynamicObject
{
    private readonly Dictionary<string, object> _values = [];

    public override bool TryGetMember(GetMemberBinder binder, out object result) => _values.TryGetValue(binder.Name, out result);

    public override bool TrySetMember(SetMemberBinder binder, object value)
    {
        _values[binder.Name] = value;
        return true;
    }
}
