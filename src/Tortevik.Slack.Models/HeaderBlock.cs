using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents a header block.
    /// </summary>
    public class HeaderBlock : AbstractMessageBlock
    {
        internal const string Type_Value = "header";

        internal const string Text_JsonProperty = "text";

        private readonly HeaderTextElement _text;

        public HeaderBlock()
        {
            _text = new HeaderTextElement();
        }

        public HeaderBlock(string text) : this()
        {
            Text.Text = text;
        }

        [JsonIgnore]
        public override string Type => Type_Value;

        /// <summary>
        /// Gets or sets the text for the block, in the form of a plain_text text object.
        /// Maximum length for the text in this field is 150 characters.
        /// </summary>
        [JsonPropertyName(Text_JsonProperty)]
        public HeaderTextElement Text
        {
            get => _text;
            // Copies Text and Emoji into the owned element instead of replacing it. The 1 to 150
            // bounds stay, and later changes to value don't reach the block. A null value throws.
            set
            {
                _text.Text = value.Text;
                _text.Emoji = value.Emoji;
            }
        }

        public override IEnumerable<JsonValidationResult> Validate(string path)
        {
            // The text is validated under this block's path combined with "text".
            return base.Validate(path).Concat(Text.Validate(JsonValidationHelper.CombineJsonPath(path, Text_JsonProperty)));
        }
    }
}
