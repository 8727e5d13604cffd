/*
 * Models a section message block with optional text, up to ten text fields and an optional
 * accessory, for System.Text.Json serialization. ElementTypeInfoResolver adjusts the block's
 * serialization contract so an empty fields list is left out of the output. Validate yields the
 * base block's results first, then this block's own errors and each child's errors, each tagged
 * with a JSON path.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Tortevik.Utils;
using Tortevik.Utils.Json;

namespace Tortevik.Slack.Models;

public class SectionBlock : AbstractMessageBlock
{
    internal const string Type_Value = "section";
    /// <summary>
    /// Validate checks this limit; eleven or more fields yield one error on the fields path instead
    /// of per-field validation.
    /// </summary>
    internal const int Fields_MaxCount = 10;

    //=============

    internal const string Text_JsonProperty = "text";
    internal const string Fields_JsonProperty = "fields";
    internal const string Accessory_JsonProperty = "accessory";

    //=============

    private List<AbstractTextElement>? _fields;

    //=============

    internal static void ElementTypeInfoResolver(JsonTypeInfo typeInfo)
    {
        if (typeInfo.Type == typeof(SectionBlock))
        {
            foreach (JsonPropertyInfo jpi in typeInfo.Properties)
            {
                if (jpi.Name == Fields_JsonProperty)
                {
                    // The Fields getter never returns null, so a WhenWritingNull condition would
                    // not drop it; this predicate skips the property when the list has no items.
                    jpi.ShouldSerialize = (obj, value) => !((System.Collections.IEnumerable)value).IsNullOrEmpty();
                }
            }
        }
    }

    //=============

    [JsonIgnore]
    public override string Type => Type_Value;

    //-------------

    [JsonPropertyName(Text_JsonProperty)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AbstractTextElement? Text { get; set; }

    //-------------

    [JsonPropertyName(Fields_JsonProperty)]
    public List<AbstractTextElement> Fields { get => _fields ?? (_fields = new List<AbstractTextElement>()); set => _fields = value; }

    //-------------

    [JsonPropertyName(Accessory_JsonProperty)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ISectionBlockAccessory? Accessory { get; set; }

    //=============

    public override IEnumerable<JsonValidationResult> Validate(string path)
    {
        foreach (JsonValidationResult vr in base.Validate(path))
        {
            yield return vr;
        }
        // A section needs text, at least one field, or both; one error is reported when neither is
        // present.
        if (Text is null && _fields.IsNullOrEmpty())
        {
            yield return new JsonValidationResult(SlackStrings.ERROR_InvalidSectionElement, path);
        }
        if (Text is not null)
        {
            foreach (JsonValidationResult vr in Text.Validate(JsonValidationHelper.CombineJsonPath(path, Text_JsonProperty)))
            {
                yield return vr;
            }
        }
        if (_fields is not null && _fields.Count > Fields_MaxCount)
        {
            yield return new JsonValidationResult(SlackStrings.ERROR_SectionBlockFieldsTooMuch, path, Fields_JsonProperty);
        }
        else if (!_fields.IsNullOrEmpty())
        {
            int i = 0;
            foreach (AbstractTextElement field in _fields!)
            {
                // The index is written in decimal, so the third field's path segment is fields[2].
                string fieldPath = JsonValidationHelper.CombineJsonPath(path, $"{Fields_JsonProperty}[{i:d}]");
                foreach (JsonValidationResult vr in field.Validate(fieldPath))
                {
                    yield return vr;
                }
                ++i;
            }
        }
        if (Accessory is not null)
        {
            foreach (JsonValidationResult vr in Accessory.Validate(JsonValidationHelper.CombineJsonPath(path, Accessory_JsonProperty)))
            {
                yield return vr;
            }
        }
    }
}
