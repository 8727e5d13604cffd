/*
 * Describes an SFTP server used as job storage, with identical backup and restore subclasses. The
 * base passes the Sftp storage type and 22, the standard SSH port, to its parent. It adds the
 * login method, the key and its password, and an expected server fingerprint, and appends its
 * checks after the parent's validation.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.BackupJob;
using Tortevik.SqlBak3.App.SqlBakCli.DC.RestoreJob;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.SqlBak3.Common.Storage.Ftp;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Storage.Sftp;

/// <summary>
/// An SFTP (SSH) server; the login is a password or a private key (its text or a file path).
/// </summary>
internal abstract class AbstractSftpSettingsDc() : AbstractRebexSettingsDc(StorageTypeEnum.Sftp, 22)
{
    public const string AuthenticationMethod_JsonProperty = "authentication_method";
    public const string ServerFingerprintMD5_JsonProperty = "server_fingerprint_md5";
    public const string SshPrivateKey_JsonProperty = "ssh_private_key";

    [JsonPropertyName(AuthenticationMethod_JsonProperty)]
    [JsonConverter(typeof(JsonEnumConverter))]
    public SftpAuthenticationMethodEnum AuthenticationMethod { get; init; } = SftpAuthenticationMethodEnum.Password;

    /// <summary>
    /// Hex string.
    /// </summary>
    [JsonPropertyName(ServerFingerprintMD5_JsonProperty)]
    public string? ServerFingerprintMD5 { get; init; }

    /// <summary>
    /// Read and written through the protected-string converter, like the key password below.
    /// </summary>
    [JsonPropertyName(SshPrivateKey_JsonProperty)]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? SshPrivateKey { get; init; }

    [JsonPropertyName("ssh_private_key_password")]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? SshPrivateKeyPassword { get; init; }

    /// <summary>
    /// The key is required only for public-key login, so a password entry without a key passes. The
    /// fingerprint is checked as hex only when given, so null skips that check.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(base.Validate(path),
        JsonValidationHelper.ValidateEnumValue(AuthenticationMethod, path, AuthenticationMethod_JsonProperty),
        AuthenticationMethod == SftpAuthenticationMethodEnum.PublicKey && string.IsNullOrWhiteSpace(SshPrivateKey)
            ? [JsonValidationHelper.RequiredValueNotSpecified(path, SshPrivateKey_JsonProperty)] : [],
        ServerFingerprintMD5 != null ? JsonValidationHelper.ValidateHexString(ServerFingerprintMD5, path, ServerFingerprintMD5_JsonProperty) : []);
}

internal class BackupJobSftpSettingsDc : AbstractSftpSettingsDc, IBackupJobStorageSettingsDc;

internal class RestoreJobSftpSettingsDc : AbstractSftpSettingsDc, IRestoreJobStorageSettingsDc;
