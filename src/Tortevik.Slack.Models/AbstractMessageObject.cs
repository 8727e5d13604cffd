using System.Text.Json.Serialization;
using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents an abstract message object: block or element.
    /// </summary>
    public abstract class AbstractMessageObject : IValidatableJson
    {
        internal const string Type_JsonProperty = "type";

        /// <summary>
        /// Gets the string type of the message object.
        /// </summary>
        [JsonIgnore]
        public abstract string Type { get; }

        /// <summary>
        /// path is this object's JSON location. Implementations combine it with property names for
        /// nested objects.
        /// </summary>
        public abstract IEnumerable<JsonValidationResult> Validate(string path);
    }
}
