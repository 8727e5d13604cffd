/*
 * A divider block carries only the inherited block_id, and "divider" selects this type during
 * polymorphic JSON handling.
 */
using System.Text.Json.Serialization;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents a divider block.
    /// </summary>
    public class DividerBlock : AbstractMessageBlock
    {
        internal const string Type_Value = "divider";

        [JsonIgnore]
        public override string Type => Type_Value;
    }
}
