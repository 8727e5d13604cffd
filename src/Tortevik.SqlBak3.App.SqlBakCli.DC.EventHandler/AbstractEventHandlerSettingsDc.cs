/*
 * Describes an event-handler script in a job file, and the polymorphic converter picks the
 * concrete class from the JSON "type" value. Each class reports its kind through EventHandlerType,
 * which JSON neither reads nor writes. The base Validate checks the script text, and the
 * source-script class adds its timeout check after the base results.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;

/// <summary>
/// A script run on an event of the job run: <c>shell_script</c> or <c>source_script</c> (e.g. SQL run by the source).
/// </summary>
[JsonPolymorphicConverter("type")]
[JsonKnownType(typeof(ShellScriptEventHandlerSettingsDc), EventHandlerTypeEnumDefs.ShellScript_EnumMember)]
[JsonKnownType(typeof(SourceScriptEventHandlerSettingsDc), EventHandlerTypeEnumDefs.SourceScript_EnumMember)]
internal abstract class AbstractEventHandlerSettingsDc : IValidatableJson
{
    public const string ContinueOnError_JsonProperty = "continue_on_error";

    public const string Text_JsonProperty = "text";

    public const string Timeout_JsonProperty = "timeout";

    [JsonIgnore]
    public abstract EventHandlerTypeEnum EventHandlerType { get; }

    [JsonPropertyName(ContinueOnError_JsonProperty)]
    public bool ContinueOnError { get; init; } = EventHandlerDefaults.ContinueOnError;

    [JsonPropertyName(Text_JsonProperty)]
    public string? Text { get; init; }

    /// <summary>
    /// Whitespace-only text counts as missing, so "  " yields one required-value result.
    /// </summary>
    public virtual IEnumerable<JsonValidationResult> Validate(string path)
        => string.IsNullOrWhiteSpace(Text) ? [JsonValidationHelper.RequiredValueNotSpecified(path, Text_JsonProperty)] : [];
}

internal class ShellScriptEventHandlerSettingsDc : AbstractEventHandlerSettingsDc
{
    public override EventHandlerTypeEnum EventHandlerType => EventHandlerTypeEnum.ShellScript;
}

internal class SourceScriptEventHandlerSettingsDc : AbstractEventHandlerSettingsDc
{
    public override EventHandlerTypeEnum EventHandlerType => EventHandlerTypeEnum.SourceScript;

    /// <summary>
    /// Seconds; 0 means no limit.
    /// </summary>
    [JsonPropertyName(Timeout_JsonProperty)]
    public int Timeout { get; init; } = EventHandlerDefaults.Timeout;

    /// <summary>
    /// Base results come first. A negative timeout, e.g. -5, adds one invalid-value result, while 0
    /// and any positive value pass.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(base.Validate(path),
        Timeout < 0 ? [JsonValidationHelper.InvalidValueD(Timeout, DcStrings.ValidTimeoutSec, path, Timeout_JsonProperty)] : []);
}
