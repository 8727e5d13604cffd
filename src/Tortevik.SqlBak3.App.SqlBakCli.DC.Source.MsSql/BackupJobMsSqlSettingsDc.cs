using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using Tortevik.Utils;
using Tortevik.Utils.Json;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Converters;
using Tortevik.SqlBak3.App.SqlBakCli.DC.EventHandler;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.SqlBak3.Common.Resources;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;

/// <summary>
/// Class holds backup MsSql job source settings.
/// </summary>
internal class BackupJobMsSqlSettingsDc
    : AbstractMsSqlSettingsDc, IBackupJobSourceSettingsDc<MsSqlDatabaseBackupSettingsDc>
{
    public const string BackupFolder_JsonProperty = "backup_folder";

    public const string UseServerSideCompression_JsonProperty = "use_server_side_compression";

    public const string BackupThreadsCount_JsonProperty = "backup_threads_count";

    public const string EnableChecksum_JsonProperty = "enable_checksum";

    public const string VerifyAfterBackup_JsonProperty = "verify_after_backup";

    public const string BackupItems_JsonProperty = "databases";

    public const string BackupItemTypes_JsonProperty = "database_types";

    public const string BeforeBackupStartedEventHandlers_JsonProperty = "before_database_backup";

    public const string AfterBackupFinishedEventHandlers_JsonProperty = "after_database_backup";

    /// <summary>
    /// These members hand the MS SQL key names, such as databases, to code that works through the
    /// interface.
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
    /// Gets whether the database is backed up using s Native Microsoft SQL Server Backup
    /// with Server Side Compression. This feature enables you to reduce the size of backups, usnig server' CPU.
    /// When set, overrides instance settings.
    /// </summary>
    [JsonPropertyName(UseServerSideCompression_JsonProperty)]
    public bool? UseServerSideCompression { get; init; }


    /// <summary>
    /// Gets use request thread count.
    /// This options is used for performing Parallel Database Backups.
    /// When set, overrides instance settings.
    /// </summary>
    [JsonPropertyName(BackupThreadsCount_JsonProperty)]
    public int? BackupThreadsCount { get; init; }


    /// <summary>
    /// Gets whether checksum enable checksum (default false).
    /// </summary>
    [JsonPropertyName(EnableChecksum_JsonProperty)]
    public bool? EnableChecksum { get; init; }


    /// <summary>
    /// Gets whether enable backup checksum verification.
    /// It adds overhead to the backup process.
    /// </summary>
    [JsonPropertyName(VerifyAfterBackup_JsonProperty)]
    public bool? VerifyAfterBackup { get; init; }


    /// <summary>
    /// Gets backup items settings (databases) - databases to be backed up.
    /// Null for all.
    /// </summary>
    [JsonPropertyName(BackupItems_JsonProperty)]
    public MsSqlDatabaseBackupSettingsDc[] BackupItems { get; init; } = null;


    /// <summary>
    /// Gets source DB object types to back up.
    /// By default back up databases and tables.
    /// </summary>
    [JsonPropertyName(BackupItemTypes_JsonProperty)]
    [JsonArrayItemConverter(typeof(JsonEnumConverter))]
    public SourceObjectTypeEnum[] BackupItemTypes { get; init; } = null;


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
    /// Gets after uploads succeded event handlers.
    /// </summary>
    [JsonPropertyName("after_uploads")]
    public AbstractEventHandlerSettingsDc[] AfterUploadsFinishedEventHandlers { get; init; } = null;


    /// <inheritdoc />
    public override IEnumerable<JsonValidationResult> Validate(string path)
    {
        // Connection and common source checks come first.
        foreach (JsonValidationResult vr in base.Validate(path))
        {
            yield return vr;
        }

        // Checks typed on MsSqlDatabaseBackupSettingsDc, run after the connection checks.
        foreach (JsonValidationResult vr in DcValidationHelper.Validate<MsSqlDatabaseBackupSettingsDc>(this, path))
        {
            yield return vr;
        }

        // A null count compares as false and passes, so the instance setting stays in force. Only
        // 0 or a negative count fails.
        if (BackupThreadsCount <= 0)
        {
            // The count reaching this point is never null, because null never passes the
            // comparison above.
            yield return JsonValidationHelper.InvalidValue(BackupThreadsCount, path, BackupThreadsCount_JsonProperty);
        }
    }
}
