using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents an abstract text element.
    /// </summary>
    [JsonPolymorphicConverter("type")]
    [JsonKnownType(typeof(PlainTextElement), PlainTextElement.Type_Value)]
    [JsonKnownType(typeof(MarkdownTextElement), MarkdownTextElement.Type_Value)]
    public abstract class AbstractTextElement : AbstractMessageObject
    {
        internal const string Text_JsonProperty = "text";

        protected readonly int _minLength;
        protected readonly int _maxLength;

        /// <summary>
        /// Length bounds are fixed per subclass at construction. Text starts empty, so an element
        /// with a minimum of 1 fails validation until text is set.
        /// </summary>
        protected AbstractTextElement(int minLength, int maxLength)
        {
            _minLength = minLength;
            _maxLength = maxLength;
            Text = string.Empty;
        }
        
        /// <summary>
        /// Gets or sets the text for the block, in the form of a plain_text or
        /// <c>mrkdwn</c> text object.
        /// </summary>
        [JsonPropertyName(Text_JsonProperty)]
        public string Text { get; set; }
        
        /// <summary>
        /// The check runs when the results are enumerated, so it reflects Text at that moment.
        /// </summary>
        public override IEnumerable<JsonValidationResult> Validate(string path)
        {
            foreach (var vr in JsonValidationHelper.ValidateStringLength(Text, _minLength, _maxLength, path, Text_JsonProperty))
                yield return vr;
        }
    }
}
