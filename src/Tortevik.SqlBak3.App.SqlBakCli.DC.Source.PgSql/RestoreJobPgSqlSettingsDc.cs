/*
 * Adds restore-job fields to the PostgreSQL connection settings: the databases to restore, the id
 * of the backups source, a restore folder, and event handlers run before and after each database
 * restore. The key names are exposed through explicit IRestoreJobSourceSettingsDc members so
 * shared code can refer to them. Validate appends DcValidationHelper's checks after the connection
 * checks.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.Utils.Json;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;

internal class RestoreJobPgSqlSettingsDc : AbstractPgSqlSettingsDc, IRestoreJobSourceSettingsDc<PgSqlDatabaseRestoreSettingsDc>
{
   public const string RestoreItems_JsonProperty = "databases";
   public const string BeforeRestoreStartedEventHandlers_JsonProperty = "before_database_restore";
   public const string AfterRestoreFinishedEventHandlers_JsonProperty = "after_database_restore";

   /// <summary>
   /// Like the backup job class, these explicit members return the class constants for use by
   /// generic code.
   /// </summary>
   string IRestoreJobSourceSettingsDc.RestoreItems_JsonProperty => RestoreItems_JsonProperty;

   string IRestoreJobSourceSettingsDc.BeforeRestoreStartedEventHandlers_JsonProperty => BeforeRestoreStartedEventHandlers_JsonProperty;

   string IRestoreJobSourceSettingsDc.AfterRestoreFinishedEventHandlers_JsonProperty => AfterRestoreFinishedEventHandlers_JsonProperty;

   [JsonPropertyName(RestoreItems_JsonProperty)]
   public PgSqlDatabaseRestoreSettingsDc[]? RestoreItems { get; init; } = null;

   /// <summary>
   /// backups_source_id and restore_folder use literal keys and are not checked anywhere in this
   /// class.
   /// </summary>
   [JsonPropertyName("backups_source_id")]
   public string? BackupsSourceId { get; init; } = null;

   [JsonPropertyName("restore_folder")]
   public string? RestoreFolder { get; init; } = null;

   [JsonPropertyName(BeforeRestoreStartedEventHandlers_JsonProperty)]
   public AbstractEventHandlerSettingsDc[]? BeforeRestoreStartedEventHandlers { get; init; } = null;

   [JsonPropertyName(AfterRestoreFinishedEventHandlers_JsonProperty)]
   public AbstractEventHandlerSettingsDc[]? AfterRestoreFinishedEventHandlers { get; init; } = null;

   public override IEnumerable<JsonValidationResult> Validate(string path)
   {
      // Job-level results from DcValidationHelper follow all connection-settings results.
      return base.Validate(path).Concat(DcValidationHelper.Validate(this, path));
   }
}
