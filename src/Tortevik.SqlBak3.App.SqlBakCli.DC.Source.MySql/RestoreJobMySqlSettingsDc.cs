using System.Text.Json.Serialization;
using Tortevik.Utils.Json;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;

/// <summary>
/// Class holds restore mysql job source settings.
/// </summary>
internal class RestoreJobMySqlSettingsDc : AbstractMySqlSettingsDc, IRestoreJobSourceSettingsDc<MySqlDatabaseRestoreSettingsDc>
{
    /// <summary>
    /// These strings are the accepted configuration keys. Changing one also changes the name
    /// reported through the matching explicit interface member below.
    /// </summary>
    public const string RestoreItems_JsonProperty = "databases";

    public const string BeforeRestoreStartedEventHandlers_JsonProperty = "before_database_restore";

    public const string AfterRestoreFinishedEventHandlers_JsonProperty = "after_database_restore";

    /// <summary>
    /// Explicit members hand the same constants to code working through
    /// IRestoreJobSourceSettingsDc, so it sees MySQL-specific keys such as "databases" rather than
    /// fixed names.
    /// </summary>
    string IRestoreJobSourceSettingsDc.RestoreItems_JsonProperty => RestoreItems_JsonProperty;

    string IRestoreJobSourceSettingsDc.BeforeRestoreStartedEventHandlers_JsonProperty
        => BeforeRestoreStartedEventHandlers_JsonProperty;

    string IRestoreJobSourceSettingsDc.AfterRestoreFinishedEventHandlers_JsonProperty
        => AfterRestoreFinishedEventHandlers_JsonProperty;

    /// <summary>
    /// Gets restore items settings - databases to be restored.
    /// Null for all.
    /// </summary>
    [JsonPropertyName(RestoreItems_JsonProperty)]
    public MySqlDatabaseRestoreSettingsDc[] RestoreItems { get; init; } = null;


    /// <summary>
    /// Gets backups source id.
    /// </summary>
    [JsonPropertyName("backups_source_id")]
    public string BackupsSourceId { get; init; } = null;


    /// <summary>
    /// Gets restore folder.
    /// For MSSql files will be restored to this folder using backup file name.
    /// </summary>
    [JsonPropertyName("restore_folder")]
    public string RestoreFolder { get; init; } = null;


    /// <summary>
    /// Gets before database restore event handlers.
    /// </summary>
    [JsonPropertyName(BeforeRestoreStartedEventHandlers_JsonProperty)]
    public AbstractEventHandlerSettingsDc[] BeforeRestoreStartedEventHandlers { get; init; } = null;


    /// <summary>
    /// Gets after database restore event handlers.
    /// </summary>
    [JsonPropertyName(AfterRestoreFinishedEventHandlers_JsonProperty)]
    public AbstractEventHandlerSettingsDc[] AfterRestoreFinishedEventHandlers { get; init; } = null;


    /// <inheritdoc />
    public override IEnumerable<JsonValidationResult> Validate(string path)
        => base.Validate(path).Concat(DcValidationHelper.Validate<MySqlDatabaseRestoreSettingsDc>(this, path));
}
