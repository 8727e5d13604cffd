/*
 * Adds backup-job fields to the PostgreSQL connection settings: a backup folder, the databases and
 * object types to back up, and event handler lists run around each database backup and after
 * uploads. Its JSON key names are exposed through explicit IBackupJobSourceSettingsDc members, so
 * shared code can name them in results. Validate appends DcValidationHelper's checks after the
 * connection checks.
 */
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.Utils.Json;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;

internal class BackupJobPgSqlSettingsDc : AbstractPgSqlSettingsDc, IBackupJobSourceSettingsDc<PgSqlDatabaseBackupSettingsDc>
{
   public const string BackupFolder_JsonProperty = "backup_folder";
   public const string BackupItems_JsonProperty = "databases";
   public const string BackupItemTypes_JsonProperty = "database_types";
   public const string BeforeBackupStartedEventHandlers_JsonProperty = "before_database_backup";
   public const string AfterBackupFinishedEventHandlers_JsonProperty = "after_database_backup";

   /// <summary>
   /// These explicit interface members return the class constants, letting generic code name this
   /// type's keys without knowing the type itself.
   /// </summary>
   string IBackupJobSourceSettingsDc.BackupItems_JsonProperty => BackupItems_JsonProperty;

   string IBackupJobSourceSettingsDc.BackupItemTypes_JsonProperty => BackupItemTypes_JsonProperty;

   string IBackupJobSourceSettingsDc.BeforeBackupStartedEventHandlers_JsonProperty => BeforeBackupStartedEventHandlers_JsonProperty;

   string IBackupJobSourceSettingsDc.AfterBackupFinishedEventHandlers_JsonProperty => AfterBackupFinishedEventHandlers_JsonProperty;

   [JsonPropertyName(BackupFolder_JsonProperty)]
   public string? BackupFolder { get; init; } = null;

   [JsonPropertyName(BackupItems_JsonProperty)]
   public PgSqlDatabaseBackupSettingsDc[]? BackupItems { get; init; } = null;

   [JsonPropertyName(BackupItemTypes_JsonProperty)]
   [JsonArrayItemConverter(typeof(JsonEnumConverter))]
   public SourceObjectTypeEnum[]? BackupItemTypes { get; init; } = null;

   [JsonPropertyName(BeforeBackupStartedEventHandlers_JsonProperty)]
   public AbstractEventHandlerSettingsDc[]? BeforeBackupStartedEventHandlers { get; init; } = null;

   [JsonPropertyName(AfterBackupFinishedEventHandlers_JsonProperty)]
   public AbstractEventHandlerSettingsDc[]? AfterBackupFinishedEventHandlers { get; init; } = null;

   /// <summary>
   /// This key is a literal with no matching interface member in this class.
   /// </summary>
   [JsonPropertyName("after_uploads")]
   public AbstractEventHandlerSettingsDc[]? AfterUploadsFinishedEventHandlers { get; init; } = null;

   public override IEnumerable<JsonValidationResult> Validate(string path)
   {
      // Job-level checks from DcValidationHelper come after every connection-settings result.
      return base.Validate(path).Concat(DcValidationHelper.Validate(this, path));
   }
}
