using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents a text element formatted with markdown. Maximum length for the text in this field is 3000 characters.
    /// </summary>
    public class MarkdownTextElement : AbstractTextElement, IContextBlockElement
    {
        internal const string Type_Value = "mrkdwn";

        internal const string Verbatim_JsonProperty = "verbatim";

        /// <summary>
        /// Writes "verbatim" only when it is true; false, the constructor default, is left out. The
        /// exact type check means subclasses don't get this rule.
        /// </summary>
        internal static void ElementTypeInfoResolver(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Type == typeof(MarkdownTextElement))
            {
                foreach (var property in typeInfo.Properties)
                {
                    if (property.Name == Verbatim_JsonProperty)
                    {
                        property.ShouldSerialize = (obj, value) => (bool)value!;
                    }
                }
            }
        }

        /// <summary>
        /// Lets subclasses set their own length bounds; the public constructors use 1 to 3000.
        /// </summary>
        internal MarkdownTextElement(int minLength, int maxLength) : base(minLength, maxLength)
        {
            Verbatim = false;
        }

        public MarkdownTextElement() : this(1, 3000)
        { }

        /// <summary>
        /// Length is checked only in Validate, not when Text is set here.
        /// </summary>
        public MarkdownTextElement(string text) : this()
        {
            Text = text;
        }

        /// <summary>
        /// Gets the text element type.
        /// </summary>
        [JsonIgnore]
        public override string Type => Type_Value;
        
        /// <summary>
        /// Gets or sets a value indicating whether or not to treat URLs provided as
        /// plain text links. Defaults to false.
        /// </summary>
        [JsonPropertyName(Verbatim_JsonProperty)]
        public bool Verbatim { get; set; }
    }
}
