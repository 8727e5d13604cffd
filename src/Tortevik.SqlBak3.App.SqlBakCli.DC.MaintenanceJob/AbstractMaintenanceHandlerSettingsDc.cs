/*
 * Chooses the handler class from each entry's "type" value and reads the shared fields under the
 * JSON names defined by AbstractEventHandlerSettingsDc. Every handler needs non-blank text. Only
 * the source script adds a timeout, which defaults from MaintenanceDefaults and must not be
 * negative.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.MaintenanceJob;

/// <summary>
/// A script that the maintenance job runs on a source: <c>shell_script</c> or <c>source_script</c> (e.g. SQL run by the source).
/// </summary>
[JsonPolymorphicConverter("type")]
[JsonKnownType(typeof(ShellScriptMaintenanceHandlerSettingsDc), MaintenanceHandlerTypeEnumDefs.ShellScript_EnumMember)]
[JsonKnownType(typeof(SourceScriptMaintenanceHandlerSettingsDc), MaintenanceHandlerTypeEnumDefs.SourceScript_EnumMember)]
internal abstract class AbstractMaintenanceHandlerSettingsDc : IValidatableJson
{
    /// <summary>
    /// Not validated. When the key is absent, the MaintenanceDefaults value applies.
    /// </summary>
    [JsonPropertyName(AbstractEventHandlerSettingsDc.ContinueOnError_JsonProperty)]
    public bool ContinueOnError { get; init; } = MaintenanceDefaults.MaintenanceHandlerDefaults.ContinueOnError;

    [JsonPropertyName(AbstractEventHandlerSettingsDc.Text_JsonProperty)]
    public string? Text { get; init; }

    public virtual IEnumerable<JsonValidationResult> Validate(string path)
        => string.IsNullOrWhiteSpace(Text) ? [JsonValidationHelper.RequiredValueNotSpecified(path, AbstractEventHandlerSettingsDc.Text_JsonProperty)] : [];
}

/// <summary>
/// Adds no fields; the type value alone selects it.
/// </summary>
internal class ShellScriptMaintenanceHandlerSettingsDc : AbstractMaintenanceHandlerSettingsDc;

internal class SourceScriptMaintenanceHandlerSettingsDc : AbstractMaintenanceHandlerSettingsDc
{
    /// <summary>
    /// Seconds; 0 means no limit.
    /// </summary>
    [JsonPropertyName(AbstractEventHandlerSettingsDc.Timeout_JsonProperty)]
    public int Timeout { get; init; } = MaintenanceDefaults.MaintenanceHandlerDefaults.Timeout;

    /// <summary>
    /// The base text check always runs. A timeout of -5 adds one InvalidValueD result, while 0
    /// passes.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(base.Validate(path),
        Timeout < 0 ? [JsonValidationHelper.InvalidValueD(Timeout, DcStrings.ValidTimeoutSec, path, AbstractEventHandlerSettingsDc.Timeout_JsonProperty)] : []);
}
