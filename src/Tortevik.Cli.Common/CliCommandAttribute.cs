using System;

namespace Tortevik.Cli.Common
{
    /// <summary>
    /// Represents the CLI command attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CliCommandAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the attribute.
        /// </summary>
        /// <param name="name">Command name.</param>
        public CliCommandAttribute(string name) =>
            Name = name;

        /// <summary>
        /// Gets the command name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets whether to hide the command in the help.
        /// </summary>
        public bool IsHidden { get; set; } = false;

        public int HelpIndex { get; set; } = 0;

        public string? DisplayName { get; set; }

        /// <summary>
        /// A converter known to CliCommandAttributeConverter takes over text and resource type
        /// lookup; otherwise the text comes from ResourceType.
        /// </summary>
        public string? GetDisplayName()
        {
            var converter = CliCommandAttributeConverter.GetConverter(Converter);
            return converter is null
                ? CliResourceExt.GetAttributeText(DisplayName, ResourceType)
                : converter.GetDisplayName(DisplayName, converter.GetResourceType(ResourceType));
        }

        public string? Description { get; set; }

        /// <summary>
        /// Resolved the same way as GetDisplayName.
        /// </summary>
        public string? GetDescription()
        {
            var converter = CliCommandAttributeConverter.GetConverter(Converter);
            return converter is null
                ? CliResourceExt.GetAttributeText(Description, ResourceType)
                : converter.GetDescription(Description, converter.GetResourceType(ResourceType));
        }

        public Type? ResourceType { get; set; }

        public Type? Converter { get; set; }
    }
}
