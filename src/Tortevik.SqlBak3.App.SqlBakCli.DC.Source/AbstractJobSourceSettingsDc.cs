/*
 * Base for a job source entry. The subclass constructor fixes SourceType, which is ignored in
 * JSON, while the id and custom name come from the file.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source;

internal abstract class AbstractJobSourceSettingsDc : IJobSourceSettingsDc
{
    public const string SourceId_JsonProperty = "id";

    public const string CustomName_JsonProperty = "name";

    protected AbstractJobSourceSettingsDc(SourceTypeEnum sourceType)
    {
        SourceType = sourceType;
    }

    [JsonIgnore]
    public SourceTypeEnum SourceType { get; }

    [JsonPropertyName(SourceId_JsonProperty)]
    public string SourceId { get; init; }

    [JsonPropertyName(CustomName_JsonProperty)]
    public string? CustomName { get; init; }

    /// <summary>
    /// A missing id passes unchecked; a present one goes through ValidateCustomId.
    /// </summary>
    public virtual IEnumerable<JsonValidationResult> Validate(string path)
        => SourceId == null ? [] : DcValidationHelper.ValidateCustomId(SourceId, path, SourceId_JsonProperty);
}
