using System.Runtime.CompilerServices;

namespace Tortevik.Utils;

/// <summary>
/// Reflection utilities
/// </summary>
public static class ReflectionUtils
{
    /// <summary>
    /// Gets current method name
    /// </summary>
    public static string GetCurrentMethodName([CallerMemberName] string callerName = "") => callerName;
}
