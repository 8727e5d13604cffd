using System.Dynamic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Tortevik.Razor;

/// <summary>
/// Makes an anonymous model readable from a compiled template (anonymous types are internal to their assembly).
/// </summary>
public static class ModelWrapper
{
    public static object WrapIsNeeded(object model)
        => model.GetType() is var type && type.IsDefined(typeof(CompilerGeneratedAttribute)) && type.Name.Contains("AnonymousType")
            ? new AnonymousModel(model)
            : model;

    private sealed class AnonymousModel(object model) : DynamicObject
    {
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var property = model.GetType().GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Instance);
            result = property?.GetValue(model) is { } value ? WrapIsNeeded(value) : null;
            return property != null;
        }
    }
}
