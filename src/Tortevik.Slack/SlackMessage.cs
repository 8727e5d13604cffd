using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Tortevik.Slack.Models;
using Tortevik.Utils;
using Tortevik.Utils.Json;

namespace Tortevik.Slack
{
    /// <summary>
    /// Represents a Slack message.
    /// </summary>
    public class SlackMessage : IValidatableJson
    {
        private const string Text_JsonProperty = "text";
        private const string Channel_JsonProperty = "channel";
        private const string UserName_JsonProperty = "username";
        private const string IconUrl_JsonProperty = "icon_url";
        private const string IconEmoji_JsonProperty = "icon_emoji";
        private const string IsMarkdown_JsonProperty = "mrkdwn";
        private const string Blocks_JsonProperty = "blocks";

        private List<AbstractMessageBlock>? _blocks;

        internal static void ElementTypeInfoResolver(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Type == typeof(SlackMessage))
            {
                foreach (var property in typeInfo.Properties)
                {
                    if (property.Name == IsMarkdown_JsonProperty)
                    {
                        property.ShouldSerialize = (obj, value) => !(bool)value!;
                    }
                    else if (property.Name == Channel_JsonProperty)
                    {
                        property.ShouldSerialize = (obj, value) => !string.IsNullOrEmpty((string?)value);
                    }
                    else if (property.Name == Text_JsonProperty)
                    {
                        property.ShouldSerialize = (obj, value) => !string.IsNullOrEmpty((string?)value);
                    }
                    else if (property.Name == Blocks_JsonProperty)
                    {
                        property.ShouldSerialize = (obj, value) => !((System.Collections.IEnumerable?)value).IsNullOrEmpty();
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SlackMessage"/> class.
        /// </summary>
        public SlackMessage()
        {
            IsMarkdown = true;
        }

        /// <summary>
        /// The channel, private group, or IM channel to send the message to.
        /// </summary>
        [JsonPropertyName(Channel_JsonProperty)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Channel { get; set; }

        /// <summary>
        /// The <c>userName</c> assigned in the message.
        /// </summary>
        [JsonPropertyName(UserName_JsonProperty)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? UserName { get; set; }

        /// <summary>
        /// The <c>iconUrl</c> assigned in the message.
        /// </summary>
        [JsonPropertyName(IconUrl_JsonProperty)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? IconUrl { get; set; }

        /// <summary>
        /// The <c>iconEmoji</c> to assigned in the message.
        /// </summary>
        [JsonPropertyName(IconEmoji_JsonProperty)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? IconEmoji { get; set; }

        /// <summary>
        /// The text content of the message.
        /// </summary>
        [JsonPropertyName(Text_JsonProperty)]
        public string? Text { get; set; }

        /// <summary>
        /// Indicates whether the message's text field is formatted with markdown.
        /// </summary>
        [JsonPropertyName(IsMarkdown_JsonProperty)]
        public bool IsMarkdown { get; set; }

        /// <summary>
        /// A collection of attachments,
        /// a richly-formatted message that can be used to display a lot of information in a visually distinct way.
        /// </summary>
        [JsonPropertyName(Blocks_JsonProperty)]
        public List<AbstractMessageBlock> Blocks
        {
            get => _blocks ??= new List<AbstractMessageBlock>();
            set => _blocks = value;
        }

        public IEnumerable<JsonValidationResult> Validate(string path)
        {
            if (string.IsNullOrEmpty(Text) && _blocks.IsNullOrEmpty()) yield return new JsonValidationResult(
                SlackStrings.ERROR_InvalidMessage, path
            );
            if (IconUrl is not null)
                foreach (var vr in JsonValidationHelper.ValidateStringLength(IconUrl, 1, 255, path, IconUrl_JsonProperty))
                    yield return vr;
            if (!_blocks.IsNullOrEmpty())
            {
                var i = 0;
                foreach (var block in _blocks)
                {
                    var fieldPath = JsonValidationHelper.CombineJsonPath(path, $"{Blocks_JsonProperty}[{i:d}]");
                    foreach (var vr in block.Validate(fieldPath)) yield return vr;
                    i++;
                }
            }
        }
    }
}
