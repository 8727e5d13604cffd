using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using Tortevik.Utils;
using Tortevik.Utils.Json;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.SqlBak3.Common.Resources;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MySql;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;

/// <summary>
/// Class holds backup MySql job source settings.
/// </summary>
internal class BackupJobMySqlSettingsDc : AbstractMySqlSettingsDc, IBackupJobSourceSettingsDc<MySqlDatabaseBackupSettingsDc>
{
    public const string BackupFolder_JsonProperty = "backup_folder";

    /// <summary>
    /// Same key as the restore sources' items; the backup and restore classes read their database
    /// lists from one key name.
    /// </summary>
    public const string BackupItems_JsonProperty = "databases";

    /// <summary>
    /// Conversion passes this array to ObjectTypes unchanged, so null stays null rather than
    /// becoming an empty array.
    /// </summary>
    public const string BackupItemTypes_JsonProperty = "database_types";

    public const string IncludeColumnStatistics_JsonProperty = "include_column_statistics";

    public const string IncludeEvents_JsonProperty = "include_events";

    /// <summary>
    /// Config files must use the key write_blob_as_hex; the member name puts the words in a
    /// different order.
    /// </summary>
    public const string WriteHexAsBlob_JsonProperty = "write_blob_as_hex";

    public const string LockTables_JsonProperty = "lock_tables";

    public const string UseSingleTransaction_JsonProperty = "use_single_transaction";

    public const string DefaultCharacterSet_JsonProperty = "default_character_set";

    public const string BeforeBackupStartedEventHandlers_JsonProperty = "before_database_backup";

    public const string AfterBackupFinishedEventHandlers_JsonProperty = "after_database_backup";

    /// <summary>
    /// These explicit interface members return the constants above, keeping interface-based code
    /// and the JSON attributes in step.
    /// </summary>
    string IBackupJobSourceSettingsDc.BackupItems_JsonProperty => BackupItems_JsonProperty;

    string IBackupJobSourceSettingsDc.BackupItemTypes_JsonProperty => BackupItemTypes_JsonProperty;

    string IBackupJobSourceSettingsDc.BeforeBackupStartedEventHandlers_JsonProperty => BeforeBackupStartedEventHandlers_JsonProperty;

    string IBackupJobSourceSettingsDc.AfterBackupFinishedEventHandlers_JsonProperty => AfterBackupFinishedEventHandlers_JsonProperty;

    /// <summary>
    /// Gets backup folder.
    /// </summary>
    [JsonPropertyName(BackupFolder_JsonProperty)]
    public string BackupFolder { get; init; } = null;


    /// <summary>
    /// Gets backup items settings - databases to be backed up.
    /// Null for all.
    /// </summary>
    [JsonPropertyName(BackupItems_JsonProperty)]
    public MySqlDatabaseBackupSettingsDc[] BackupItems { get; init; } = null;


    /// <summary>
    /// Gets source db object types to back up.
    /// Statistics can only be included with a dump of the entire database or a table dump.
    /// By default back up database and tables.
    /// </summary>
    [JsonPropertyName(BackupItemTypes_JsonProperty)]
    [JsonArrayItemConverter(typeof(JsonEnumConverter))]
    public SourceObjectTypeEnum[] BackupItemTypes { get; init; } = null;


    /// <summary>
    /// Gets whether to dump statistics (see https://dev.mysql.com/doc/refman/5.7/en/column-statistics.html).
    /// </summary>
    [JsonPropertyName(IncludeColumnStatistics_JsonProperty)]
    public bool? IncludeColumnStatistics { get; init; } = MySqlDefaults.Backup.IncludeColumnStatistics;


    /// <summary>
    /// Gets whether to include events.
    /// </summary>
    [JsonPropertyName(IncludeEvents_JsonProperty)]
    public bool? IncludeEvents { get; init; } = true;


    /// <summary>
    /// Gets whether to back up binary fields as BLOBs in hex strings or as binary-data blocks.
    /// </summary>
    [JsonPropertyName(WriteHexAsBlob_JsonProperty)]
    public bool? WriteHexAsBlob { get; init; } = true;


    /// <summary>
    /// Gets whether to lock tables for backup operation.
    /// Really not needed on modern MySQL since it was designed to preform backups on live DB, though
    /// additional time speedup may be observed.
    /// </summary>
    [JsonPropertyName(LockTables_JsonProperty)]
    public bool? LockTables { get; init; } = false;


    /// <summary>
    /// Gets additional mysql Dump instructions to create a consistent snapshot of the DB and insure
    /// that binlog reference is correct. Though this should be used (along with other safety measures) on
    /// modern systems when database is heavily used.
    /// </summary>
    [JsonPropertyName(UseSingleTransaction_JsonProperty)]
    public bool? UseSingleTransaction { get; init; } = true;


    /// <summary>
    /// Gets default character set to use.
    /// </summary>
    [JsonPropertyName(DefaultCharacterSet_JsonProperty)]
    public string DefaultCharacterSet { get; init; } = MySqlDefaults.Backup.DefaultCharacterSet;


    /// <summary>
    /// Gets before backup started event handlers.
    /// </summary>
    [JsonPropertyName(BeforeBackupStartedEventHandlers_JsonProperty)]
    public AbstractEventHandlerSettingsDc[] BeforeBackupStartedEventHandlers { get; init; } = null;


    /// <summary>
    /// Gets event handlers.
    /// </summary>
    [JsonPropertyName(AfterBackupFinishedEventHandlers_JsonProperty)]
    public AbstractEventHandlerSettingsDc[] AfterBackupFinishedEventHandlers { get; init; } = null;


    /// <summary>
    /// Gets after successful uploads event handlers.
    /// </summary>
    [JsonPropertyName("after_uploads")]
    public AbstractEventHandlerSettingsDc[] AfterUploadsFinishedEventHandlers { get; init; } = null;


    /// <inheritdoc />
    public override IEnumerable<JsonValidationResult> Validate(string path)
        => base.Validate(path)
            .Concat(DcValidationHelper.Validate<MySqlDatabaseBackupSettingsDc>(this, path))
            .Concat(ValidateImpl(path));

    /// <summary>
    /// Runs only when a character set is given; null skips the check and is passed on as null. The
    /// name match is exact and case-sensitive.
    /// </summary>
    private IEnumerable<JsonValidationResult> ValidateImpl(string path)
    {
        // if value specified, but not supported
        if (DefaultCharacterSet != null)
        {
            (string, string) csColInfo = MySqlDefaults.EnumerateCharSets().FirstOrDefault(x => x.Item1 == DefaultCharacterSet);

            // FirstOrDefault on a tuple returns (null, null) when no entry matches, so both items
            // null means the name is unknown.
            if (csColInfo.Item1 == null && csColInfo.Item2 == null)
            {
                yield return JsonValidationHelper.InvalidValue(DefaultCharacterSet, path, DefaultCharacterSet_JsonProperty);
            }
            else if (csColInfo.Item2 == null)
            {
                // The name is listed but its second item is null, so it is reported as known but
                // unsupported rather than invalid.
                yield return JsonValidationHelper.UnsupportedValue(DefaultCharacterSet, path, DefaultCharacterSet_JsonProperty);
            }
        }
    }
}
