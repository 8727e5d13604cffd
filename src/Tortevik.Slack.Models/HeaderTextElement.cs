using System.Text.Json.Serialization;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents a header plain-text element. Maximum length for the text in this field is 150 characters.
    /// </summary>
    public class HeaderTextElement : PlainTextElement
    {
        /// <summary>
        /// Header text must be 1 to 150 characters. Unlike the sibling text types, Type here is
        /// written as a regular "type" property.
        /// </summary>
        public HeaderTextElement() : base(1, 150)
        { }
        
        /// <summary>
        /// Gets the text element type.
        /// </summary>
        [JsonPropertyName("type")]
        public override string Type => Type_Value;
    }
}
