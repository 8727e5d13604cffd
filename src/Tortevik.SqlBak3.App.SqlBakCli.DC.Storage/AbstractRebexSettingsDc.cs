/*
 * Holds the server, login, timeout and transfer options that FTP and SFTP storage settings share,
 * read from JSON under snake_case names. Each derived type passes its port to the constructor, and
 * a server_port value in the JSON then replaces it through the init setter. The password is
 * serialized through JsonProtectedStringConverter with StringProtector, not as a plain string.
 * Validate adds its own results to the base checks: a blank user or server name, a port outside 1
 * to 65535, and a timeout checked against a minimum of 1.
 */
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.Common.Storage;
using Tortevik.Utils.Json;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Storage;

/// <summary>
/// The settings that FTP and SFTP storages share: the server and the login.
/// </summary>
internal abstract class AbstractRebexSettingsDc : AbstractJobStorageSettingsDc
{
    /// <summary>
    /// Validate also uses these names, so each error path names the same JSON property the value
    /// was read from.
    /// </summary>
    public const string UserName_JsonProperty = "user_name";
    public const string ServerName_JsonProperty = "server_name";
    public const string ServerPort_JsonProperty = "server_port";
    public const string Timeout_JsonProperty = "timeout";

    /// <summary>
    /// The port given here is kept only when the JSON has no server_port, because init properties
    /// are set after the constructor runs.
    /// </summary>
    protected AbstractRebexSettingsDc(StorageTypeEnum storageType, int serverPort) : base(storageType)
    {
        ServerPort = serverPort;
    }

    [JsonPropertyName(UserName_JsonProperty)]
    public string? UserName { get; init; }

    [JsonPropertyName("user_password")]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string? UserPassword { get; init; }

    [JsonPropertyName(ServerName_JsonProperty)]
    public string? ServerName { get; init; }

    [JsonPropertyName(ServerPort_JsonProperty)]
    public int ServerPort { get; init; }

    /// <summary>
    /// Milliseconds.
    /// </summary>
    [JsonPropertyName(Timeout_JsonProperty)]
    public int Timeout { get; init; } = 60000;

    [JsonPropertyName("use_large_buffers")]
    public bool UseLargeBuffers { get; init; }

    /// <summary>
    /// Milliseconds; null sends no keep-alive during transfers.
    /// </summary>
    [JsonPropertyName("keep_alive_during_transfer_interval")]
    public int? KeepAliveDuringTransferInterval { get; init; }

    /// <summary>
    /// Bytes per second; null for no limit.
    /// </summary>
    [JsonPropertyName("max_transfer_speed")]
    public int? MaxTransferSpeed { get; init; }

    /// <summary>
    /// Concatenates the base results with one result per failing check. A null, empty or whitespace
    /// name counts as missing, so a ServerName of "  " fails, and ports 0 and 70000 both fall
    /// outside the range.
    /// </summary>
    public override IEnumerable<JsonValidationResult> Validate(string path) => JsonValidationHelper.Concat(base.Validate(path),
        string.IsNullOrWhiteSpace(UserName) ? [JsonValidationHelper.RequiredValueNotSpecified(path, UserName_JsonProperty)] : [],
        string.IsNullOrWhiteSpace(ServerName) ? [JsonValidationHelper.RequiredValueNotSpecified(path, ServerName_JsonProperty)] : [],
        JsonValidationHelper.ValidateRange(ServerPort, 1, 65535, path, ServerPort_JsonProperty),
        JsonValidationHelper.ValidateMinValue(Timeout, 1, false, path, Timeout_JsonProperty));
}
