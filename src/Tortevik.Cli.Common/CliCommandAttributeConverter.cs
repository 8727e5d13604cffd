/*
 * Overridable hooks for command attributes, covering the hidden flag, resource type, display name
 * and description. Each hook returns its input by default, and the display name and description
 * are resolved as resource keys through CliResourceExt.
 */
using System;
using System.Resources;

namespace Tortevik.Cli.Common
{
    using Tortevik.Common;

    /// <summary>
    /// Represents the CLI command attribute converter.
    /// </summary>
    public class CliCommandAttributeConverter
    {
        public virtual bool? GetIsHidden(bool isHidden) =>
            isHidden;

        public virtual Type? GetResourceType(Type? resourceType) =>
            resourceType;

        public virtual string? GetDisplayName(string? displayName, Type? resourceType) =>
            GetAttributeText(displayName, resourceType);

        public virtual string? GetDescription(string? description, Type? resourceType) =>
            GetAttributeText(description, resourceType);

        protected static string? GetAttributeText(string? value, Type? resourceType) =>
            CliResourceExt.GetAttributeText(value, resourceType);

        /// <summary>
        /// Creates a fresh instance per call from a parameterless constructor; a null type gives
        /// null, and a type not deriving from this class raises DevException.
        /// </summary>
        internal static CliCommandAttributeConverter? GetConverter(Type? converterType) =>
            converterType is not null
                ? Activator.CreateInstance(converterType) as CliCommandAttributeConverter ??
                    throw new DevException($"Invalid converter type: {converterType}.")
                : null;
    }
}
