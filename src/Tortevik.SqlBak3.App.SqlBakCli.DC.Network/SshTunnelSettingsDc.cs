/*
 * Holds the SSH tunnel part of a job file: the SSH server to log into, how to authenticate, and
 * which local port is forwarded to which remote host and port. The _JsonProperty constants serve
 * both as the JSON key names and as the names in validation results, so the two cannot drift
 * apart. Validate checks a tunnel only when IsEnabled is true.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.Common.Net;
using Tortevik.Ssh.Common;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Network;

/// <summary>
/// An SSH tunnel to the database server: a local port forwarded through an SSH server to the remote host and port.
/// </summary>
internal class SshTunnelSettingsDc : IValidatableJson
{
    public const string SshServerHost_JsonProperty = "ssh_server_host";
    public const string SshServerPort_JsonProperty = "ssh_server_port";
    public const string SshServerUserName_JsonProperty = "ssh_server_user_name";
    public const string SshServerAuthenticationMethod_JsonProperty = "ssh_server_authentication_method";
    public const string SshServerUserPrivateKey_JsonProperty = "ssh_server_user_private_key";
    public const string TunnelLocalPort_JsonProperty = "tunnel_local_port";
    public const string TunnelRemoteHost_JsonProperty = "tunnel_remote_host";
    public const string TunnelRemotePort_JsonProperty = "tunnel_remote_port";

    /// <summary>
    /// Defaults to true, so a tunnel object in the file is on unless it says otherwise. When false,
    /// Validate returns nothing at all.
    /// </summary>
    [JsonPropertyName("is_enabled")]
    public bool IsEnabled { get; init; } = true;

    [JsonPropertyName(SshServerHost_JsonProperty)]
    public string? SshServerHost { get; init; }

    /// <summary>
    /// Validate keeps it within 1 to 65535.
    /// </summary>
    [JsonPropertyName(SshServerPort_JsonProperty)]
    public int SshServerPort { get; init; } = SshSettingsDefaults.SshServerPort;

    [JsonPropertyName(SshServerUserName_JsonProperty)]
    public string? SshServerUserName { get; init; }

    [JsonPropertyName(SshServerAuthenticationMethod_JsonProperty)]
    [JsonConverter(typeof(JsonEnumConverter))]
    public SshServerAuthenticationMethodEnum SshServerAuthenticationMethod { get; init; } = SshSettingsDefaults.SshServerAuthenticationMethod;

    /// <summary>
    /// Goes through the protected-string converter on read and write, as do the private key and its
    /// password below.
    /// </summary>
    [JsonPropertyName("ssh_server_user_password")]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? SshServerUserPassword { get; init; }

    /// <summary>
    /// The key's text or the path of its file.
    /// </summary>
    [JsonPropertyName(SshServerUserPrivateKey_JsonProperty)]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? SshServerUserPrivateKey { get; init; }

    [JsonPropertyName("ssh_server_user_private_key_password")]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? SshServerUserPrivateKeyPassword { get; init; }

    [JsonPropertyName("ssh_server_fingerprint")]
    public string? SshServerFingerprint { get; init; }

    /// <summary>
    /// 0 takes a free port.
    /// </summary>
    [JsonPropertyName(TunnelLocalPort_JsonProperty)]
    public int TunnelLocalPort { get; init; } = SshSettingsDefaults.TunnelLocalPort;

    [JsonPropertyName(TunnelRemoteHost_JsonProperty)]
    public string? TunnelRemoteHost { get; init; }

    /// <summary>
    /// Has no default, so an omitted key leaves 0, which Validate rejects because the remote port
    /// must be 1 to 65535.
    /// </summary>
    [JsonPropertyName(TunnelRemotePort_JsonProperty)]
    public int TunnelRemotePort { get; init; }

    /// <summary>
    /// Each check yields an empty list or its results, and Concat joins them in this order, so
    /// every problem is reported at once rather than only the first. The private key is required
    /// only for public-key authentication; with any other method a missing key passes, and the
    /// password is not checked here. The local port may be 0, while the server and remote ports
    /// start at 1.
    /// </summary>
    public IEnumerable<JsonValidationResult> Validate(string path) => !IsEnabled ? [] : JsonValidationHelper.Concat(
        string.IsNullOrWhiteSpace(SshServerHost) ? [JsonValidationHelper.RequiredValueNotSpecified(path, SshServerHost_JsonProperty)] : [],
        JsonValidationHelper.ValidateRange(SshServerPort, 1, 65535, path, SshServerPort_JsonProperty),
        string.IsNullOrWhiteSpace(SshServerUserName) ? [JsonValidationHelper.RequiredValueNotSpecified(path, SshServerUserName_JsonProperty)] : [],
        JsonValidationHelper.ValidateEnumValue(SshServerAuthenticationMethod, path, SshServerAuthenticationMethod_JsonProperty),
        SshServerAuthenticationMethod == SshServerAuthenticationMethodEnum.PublicKey && string.IsNullOrWhiteSpace(SshServerUserPrivateKey)
            ? [JsonValidationHelper.RequiredValueNotSpecified(path, SshServerUserPrivateKey_JsonProperty)] : [],
        JsonValidationHelper.ValidateRange(TunnelLocalPort, 0, 65535, path, TunnelLocalPort_JsonProperty),
        string.IsNullOrWhiteSpace(TunnelRemoteHost) ? [JsonValidationHelper.RequiredValueNotSpecified(path, TunnelRemoteHost_JsonProperty)] : [],
        JsonValidationHelper.ValidateRange(TunnelRemotePort, 1, 65535, path, TunnelRemotePort_JsonProperty));
}
