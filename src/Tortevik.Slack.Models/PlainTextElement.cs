using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents a plain-text element. Maximum length for the text in this field is 3000 characters.
    /// </summary>
    public class PlainTextElement : AbstractTextElement, IContextBlockElement
    {
        internal const string Type_Value = "plain_text";

        internal const string Emoji_JsonProperty = "emoji";

        /// <summary>
        /// Writes "emoji" only when it is false; true, the constructor default, is left out. The
        /// exact type check means subclasses such as HeaderTextElement always write it.
        /// </summary>
        internal static void ElementTypeInfoResolver(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Type == typeof(PlainTextElement))
            {
                foreach (var property in typeInfo.Properties)
                {
                    if (property.Name == Emoji_JsonProperty)
                    {
                        property.ShouldSerialize = (obj, value) => !(bool)value!;
                    }
                }
            }
        }

        /// <summary>
        /// Bounds come from subclasses and from ImageBlock's title (0 to 2000); the public
        /// constructors use 1 to 3000.
        /// </summary>
        internal PlainTextElement(int minLength, int maxLength) : base(minLength, maxLength)
        {
            Emoji = true;
        }

        public PlainTextElement() : this(1, 3000)
        { }

        public PlainTextElement(string text) : this()
        {
            Text = text;
        }

        /// <summary>
        /// Gets the text element type.
        /// </summary>
        [JsonIgnore]
        public override string Type => Type_Value;
        
        /// <summary>
        /// Gets or sets the indicator a value that indicates whether emojis should be escaped into
        /// colon emoji format.
        /// </summary>
        [JsonPropertyName(Emoji_JsonProperty)]
        public bool Emoji { get; set; }
    }
}
