using System;
using System.Resources;

namespace Tortevik.Cli.Common
{
    using Tortevik.Common;

    /// <summary>
    /// Represents the CLI argument attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class CliArgumentAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the attribute.
        /// </summary>
        /// <param name="names">Argument or switch name.</param>
        public CliArgumentAttribute(string[] names) =>
            Names = names;

        /// <summary>
        /// Gets the argument name.
        /// </summary>
        public string[] Names { get; }

        /// <summary>
        /// Gets or sets whether the argument is required.
        /// </summary>
        public bool IsRequired { get; set; } = false;

        /// <summary>
        /// A converter may override IsRequired; a null result from it falls back to the property
        /// value.
        /// </summary>
        public bool GetIsRequired() =>
            CliArgumentAttributeConverter.GetConverter(Converter)?.GetIsRequired(IsRequired) ?? IsRequired;

        /// <summary>
        /// Gets or sets whether to hide an argument in feedback.
        /// </summary>
        public bool IsHidden { get; set; } = false;

        public bool GetIsHidden() =>
            CliArgumentAttributeConverter.GetConverter(Converter)?.GetIsHidden(IsHidden) ?? IsHidden;

        /// <summary>
        /// Gets or sets the default value of the attribute.
        /// </summary>
        public string? DefaultValue { get; set; }

        public string? GetDefaultValue() =>
            CliArgumentAttributeConverter.GetConverter(Converter)?.GetDefaultValue(DefaultValue) ?? DefaultValue;

        public string? DisplayName { get; set; }

        /// <summary>
        /// Without a converter, DisplayName is a resource key when ResourceType is set, otherwise
        /// literal text.
        /// </summary>
        public string? GetDisplayName()
        {
            var converter = CliArgumentAttributeConverter.GetConverter(Converter);
            return converter is null
                ? CliResourceExt.GetAttributeText(DisplayName, ResourceType)
                : converter.GetDisplayName(DisplayName, converter.GetResourceType(ResourceType) ?? ResourceType);
        }

        public string? Description { get; set; }

        public string? GetDescription()
        {
            var converter = CliArgumentAttributeConverter.GetConverter(Converter);
            return converter is null
                ? CliResourceExt.GetAttributeText(Description, ResourceType)
                : converter.GetDescription(Description, converter.GetResourceType(ResourceType));
        }

        public Type? ResourceType { get; set; }

        public Type? GetResourceType() =>
            CliArgumentAttributeConverter.GetConverter(Converter)?.GetResourceType(ResourceType) ?? ResourceType;

        /// <summary>
        /// Defaults to 0.
        /// </summary>
        public int HelpIndex { get; set; } = 0;

        public Type? ValueParserType { get; set; } = null;

        /// <summary>
        /// Type deriving from CliArgumentAttributeConverter. Each Get call creates a new instance,
        /// so it needs a public parameterless constructor.
        /// </summary>
        public Type? Converter { get; set; }
    }
}
