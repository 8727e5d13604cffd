using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents an abstract message block.
    /// </summary>
    [JsonPolymorphicConverter("type")]
    [JsonKnownType(typeof(ImageBlock), ImageBlock.Type_Value)]
    [JsonKnownType(typeof(ContextBlock), ContextBlock.Type_Value)]
    [JsonKnownType(typeof(DividerBlock), DividerBlock.Type_Value)]
    [JsonKnownType(typeof(HeaderBlock), HeaderBlock.Type_Value)]
    [JsonKnownType(typeof(SectionBlock), "section")]
    public abstract class AbstractMessageBlock : AbstractMessageObject
    {
        /// <summary>
        /// The JSON key used both by the property attribute and by validation results, so the two
        /// always agree.
        /// </summary>
        internal const string BlockId_JsonProperty = "block_id";

        /// <summary>
        /// Gets or sets a non-visual identifier for appblocks. If not specified,
        /// a <c>blockId</c> will be generated. Maximum length for this field is 255 characters.
        /// </summary>
        [JsonPropertyName(BlockId_JsonProperty)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? BlockId { get; set; }

        /// <summary>
        /// A null BlockId yields no results and is left out of the JSON. A set value must be 1 to
        /// 255 characters, so an empty string is reported.
        /// </summary>
        public override IEnumerable<JsonValidationResult> Validate(string path)
        {
            return BlockId is null
                ? Enumerable.Empty<JsonValidationResult>()
                : JsonValidationHelper.ValidateStringLength(BlockId, 1, 255, path, BlockId_JsonProperty);
        }
    }
}
