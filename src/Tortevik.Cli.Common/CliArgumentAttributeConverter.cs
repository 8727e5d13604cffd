/*
 * Lets a CliArgumentAttribute rewrite its own settings. The attribute builds a converter from its
 * Converter type and passes each stored value through the matching virtual method; the base
 * methods return their input unchanged, so a subclass overrides only what it alters. A null from
 * GetIsRequired, GetIsHidden, GetDefaultValue or GetResourceType makes the attribute fall back to
 * its stored value.
 */
using System;
using System.Resources;

namespace Tortevik.Cli.Common
{
    using Tortevik.Common;

    /// <summary>
    /// Represents the CLI argument attribute converter.
    /// </summary>
    public class CliArgumentAttributeConverter
    {
        public virtual bool? GetIsRequired(bool isRequired) =>
            isRequired;

        public virtual bool? GetIsHidden(bool isHidden) =>
            isHidden;

        public virtual string? GetDefaultValue(string? defaultValue) =>
            defaultValue;

        public virtual Type? GetResourceType(Type? resourceType) =>
            resourceType;

        public virtual string? GetDisplayName(string? displayName, Type? resourceType) =>
            GetAttributeText(displayName, resourceType);

        public virtual string? GetDescription(string? description, Type? resourceType) =>
            GetAttributeText(description, resourceType);

        protected static string? GetAttributeText(string? value, Type? resourceType) =>
            CliResourceExt.GetAttributeText(value, resourceType);

        /// <summary>
        /// A new instance is created on every call, so the type needs a public parameterless
        /// constructor; a type not deriving from this class raises DevException, and a null type
        /// yields null.
        /// </summary>
        internal static CliArgumentAttributeConverter? GetConverter(Type? converterType) =>
            converterType is not null
                ? Activator.CreateInstance(converterType) as CliArgumentAttributeConverter ??
                    throw new DevException($"Invalid converter type: {converterType}.")
                : null;
    }
}
