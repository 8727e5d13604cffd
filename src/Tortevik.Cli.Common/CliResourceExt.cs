/*
 * Resolves attribute text that may be a resource key. When both a value and a resource type are
 * given, the value is looked up in that type's static ResourceManager property; otherwise the
 * value is returned unchanged.
 */
using System;
using System.Reflection;
using System.Resources;

namespace Tortevik.Cli.Common
{
    using Tortevik.Common;

    internal static class CliResourceExt
    {
        /// <summary>
        /// Lookup fails loudly: a type with no usable ResourceManager, or a key missing from the
        /// resources, raises DevException instead of falling back to the key.
        /// </summary>
        internal static string? GetAttributeText(string? value, Type? resourceType) =>
            value is not null && resourceType is not null
                ? (GetResourceManager(resourceType) ??
                    throw new DevException("Can't get the attrubute text.",
                        new ArgumentException("The specified resource type is invalid.", nameof(resourceType))))
                    .GetString(value) ??
                    throw new DevException("Can't get the attrubute text.",
                        new ArgumentException($"The specified resource does not contain a \"{value}\" string.",
                            nameof(resourceType)))
                : value;

        /// <summary>
        /// Searches public and non-public static properties named ResourceManager, and yields null
        /// when none exists or its value is not a ResourceManager.
        /// </summary>
        private static ResourceManager? GetResourceManager(Type resourceType) =>
            resourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.
                GetValue(null) as ResourceManager;
    }
}
