using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents an element of a context block.
    /// </summary>
    [JsonPolymorphicConverter("type")]
    [JsonKnownType(typeof(PlainTextElement), PlainTextElement.Type_Value)]
    [JsonKnownType(typeof(MarkdownTextElement), MarkdownTextElement.Type_Value)]
    [JsonKnownType(typeof(ImageElement), ImageElement.Type_Value)]
    public interface IContextBlockElement : IValidatableJson
    {
    }
}
