/*
 * Checks a context block: the inherited block_id check runs first, then the element list must hold
 * one to ten items, and only then is each element validated under its own indexed path. Validation
 * yields results lazily, so callers see errors in that order.
 */
using System.Text.Json.Serialization;
using Tortevik.Utils;
using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models
{
    /// <summary>
    /// Represents a context block.
    /// </summary>
    public class ContextBlock : AbstractMessageBlock
    {
        internal const string Type_Value = "context";

        internal const int Elements_MaxCount = 10;

        internal const string Elements_JsonProperty = "elements";

        private List<IContextBlockElement>? _elements;

        [JsonIgnore]
        public override string Type => Type_Value;

        /// <summary>
        /// Gets the collection of elements contained in the block.
        /// </summary>
        [JsonPropertyName(Elements_JsonProperty)]
        public List<IContextBlockElement> Elements
        {
            // Creates the list on first read so callers can add elements without a null check;
            // Validate reads the field directly, so an untouched block still reports missing
            // elements.
            get => _elements ??= new List<IContextBlockElement>();
            set => _elements = value;
        }

        public override IEnumerable<JsonValidationResult> Validate(string path)
        {
            foreach (var vr in base.Validate(path)) yield return vr;

            // A null list and an empty list both produce the missing-elements error, and element
            // checks are skipped.
            if (_elements.IsNullOrEmpty())
            {
                yield return new JsonValidationResult(
                    SlackStrings.ERROR_ContextBlockWithoutElements, path, Elements_JsonProperty
                );
            }
            else if (Elements.Count > Elements_MaxCount)
            {
                // With eleven elements one error is reported and none of the elements is validated
                // individually.
                yield return new JsonValidationResult(
                    SlackStrings.ERROR_ContextBlockElementsTooMuch, path, Elements_JsonProperty);
            }
            else
            {
                // The index gives each element its own path segment, for example "elements[2]" for
                // the third element, so errors point to the exact item.
                var i = 0;
                foreach (var element in _elements)
                {
                    var elementPath = JsonValidationHelper.CombineJsonPath(path, $"{Elements_JsonProperty}[{i:d}]");
                    foreach (var vr in element.Validate(elementPath)) yield return vr;
                    i++;
                }
            }
        }
    }
}
