/*
 * Describes an FTP server used as job storage, with identical backup and restore subclasses. The
 * base passes the Ftp storage type and 21, the standard FTP port, to its parent. It then adds the
 * FTP connection switches and extends the parent's validation with a check of the TLS mode.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.SqlBak3.Common.Storage.Ftp;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Ftp;

/// <summary>
/// An FTP server, plain or over TLS.
/// </summary>
internal abstract class AbstractFtpSettingsDc() : AbstractRebexSettingsDc(StorageTypeEnum.Ftp, 21)
{
    public const string SslMode_JsonProperty = "ssl_mode";

    [JsonPropertyName(SslMode_JsonProperty)]
    [JsonConverter(typeof(JsonEnumConverter))]
    public FtpSslModeEnum SslMode { get; init; }

    /// <summary>
    /// Passive mode is on unless the file sets it to false. The other plain bool switches default
    /// to false, and trust_server_certificate stays null when absent.
    /// </summary>
    [JsonPropertyName("is_passive")]
    public bool IsPassive { get; init; } = true;

    [JsonPropertyName("connect_passive_later")]
    public bool ConnectPassiveLater { get; init; }

    [JsonPropertyName("server_certificate_thumbprint")]
    public string? ServerCertificateThumbprint { get; init; }

    [JsonPropertyName("disable_invalid_passive_mode_address_workaround")]
    public bool DisableInvalidPassiveModeAddressWorkaround { get; init; }

    [JsonPropertyName("enable_control_connection_flushing")]
    public bool EnableControlConnectionFlushing { get; init; }

    [JsonPropertyName("pause_before_upload_close")]
    public bool PauseBeforeUploadClose { get; init; }

    [JsonPropertyName("enable_mlst")]
    public bool EnableMLST { get; init; }

    [JsonPropertyName("trust_server_certificate")]
    public bool? TrustServerCertificate { get; init; }

    /// <summary>
    /// The SslMode check is appended after the base results. An absent ssl_mode key leaves the
    /// enum's zero value.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path)
        => base.Validate(path).Concat(JsonValidationHelper.ValidateEnumValue(SslMode, path, SslMode_JsonProperty));
}

internal class BackupJobFtpSettingsDc : AbstractFtpSettingsDc, IBackupJobStorageSettingsDc;

internal class RestoreJobFtpSettingsDc : AbstractFtpSettingsDc, IRestoreJobStorageSettingsDc;
