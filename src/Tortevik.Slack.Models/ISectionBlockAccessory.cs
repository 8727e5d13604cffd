using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents an accessory of a section block.
    /// </summary>
    [JsonPolymorphicConverter("type")]
    [JsonKnownType(typeof(ImageElement), ImageElement.Type_Value)]
    public interface ISectionBlockAccessory : IValidatableJson
    {
    }
}
