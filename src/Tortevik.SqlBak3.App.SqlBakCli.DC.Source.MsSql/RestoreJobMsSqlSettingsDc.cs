using System.Text.Json.Serialization;
using Tortevik.Utils.Json;
using Tortevik.SqlBak3.Common.Source.MsSql;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;

/// <summary>
/// Class holds restore MsSql job source settings.
/// </summary>
internal class RestoreJobMsSqlSettingsDc : AbstractMsSqlSettingsDc, IRestoreJobSourceSettingsDc<MsSqlDatabaseRestoreSettingsDc>
{
    /// <summary>
    /// Explicit interface members below return these same constants, so code that sees only
    /// IRestoreJobSourceSettingsDc reports the same JSON key names that the attributes bind to.
    /// </summary>
    public const string RestoreItems_JsonProperty = "databases";

    public const string BeforeRestoreStartedEventHandlers_JsonProperty = "before_database_restore";

    public const string AfterRestoreFinishedEventHandlers_JsonProperty = "after_database_restore";

    string IRestoreJobSourceSettingsDc.RestoreItems_JsonProperty => RestoreItems_JsonProperty;

    string IRestoreJobSourceSettingsDc.BeforeRestoreStartedEventHandlers_JsonProperty => BeforeRestoreStartedEventHandlers_JsonProperty;

    string IRestoreJobSourceSettingsDc.AfterRestoreFinishedEventHandlers_JsonProperty => AfterRestoreFinishedEventHandlers_JsonProperty;

    /// <summary>
    /// Must be present for conversion: IJobSourceSettingsExtension throws NullReferenceException
    /// ("RestoreItems is null.") when the key is missing or null.
    /// </summary>
    [JsonPropertyName(RestoreItems_JsonProperty)]
    public MsSqlDatabaseRestoreSettingsDc[]? RestoreItems { get; init; }

    [JsonPropertyName(IRestoreJobSourceSettingsDc.BackupsSourceId_JsonProperty)]
    public string? BackupsSourceId { get; init; }

    /// <summary>
    /// Gets restore folder: the database files go there, under the backup's file names.
    /// </summary>
    [JsonPropertyName(IRestoreJobSourceSettingsDc.RestoreFolder_JsonProperty)]
    public string? RestoreFolder { get; init; }

    /// <summary>
    /// Gets whether to close the other connections to the database before the restore.
    /// </summary>
    [JsonPropertyName("close_connections")]
    public bool CloseConnections { get; init; } = MsSqlDefaults.Restore.CloseConnections;

    /// <summary>
    /// Null or empty handler arrays are both allowed; conversion turns them into an empty handler
    /// list.
    /// </summary>
    [JsonPropertyName(BeforeRestoreStartedEventHandlers_JsonProperty)]
    public AbstractEventHandlerSettingsDc[]? BeforeRestoreStartedEventHandlers { get; init; }

    [JsonPropertyName(AfterRestoreFinishedEventHandlers_JsonProperty)]
    public AbstractEventHandlerSettingsDc[]? AfterRestoreFinishedEventHandlers { get; init; }

    /// <inheritdoc />
    public override IEnumerable<JsonValidationResult> Validate(string path)
        => base.Validate(path).Concat(DcValidationHelper.Validate<MsSqlDatabaseRestoreSettingsDc>(this, path));
}
