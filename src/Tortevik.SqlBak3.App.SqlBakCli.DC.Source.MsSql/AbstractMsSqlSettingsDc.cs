using System.Text.Json.Serialization;
using Tortevik.Utils;
using Tortevik.Utils.Json;
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Converters;
using Tortevik.SqlBak3.Common.Resources;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MsSql;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MsSql;

/// <summary>
/// Class holds MsSQL job source settings.
/// </summary>
internal abstract class AbstractMsSqlSettingsDc : AbstractJobSourceSettingsDc
{
    /// <summary>
    /// These constants name the keys in validation messages. The attributes below repeat the same
    /// literals, so a renamed key must change in both places.
    /// </summary>
    public const string DataSource_JsonProperty = "data_source";

    public const string IsIntegratedSecurity_JsonProperty = "is_integrated_security";

    public const string UserName_JsonProperty = "user_name";

    public const string UserPassword_JsonProperty = "user_password";

    public const string TrustServerCertificate_JsonProperty = "trust_server_certificate";

    public const string ConnectTimeout_JsonProperty = "connect_timeout";

    public const string CommandTimeout_JsonProperty = "command_timeout";

    public const string ConnectionEncrypt_JsonProperty = "connection_encrypt";

    /// <summary>
    /// Gets the name or network address of the instance of MsSql to connect to.
    /// </summary>
    [JsonPropertyName("data_source")]
    public string DataSource { get; init; } = ".";


    /// <summary>
    /// Gets value that indicates whether User ID and Password are specified in the connection
    /// (when using SQL Server), otherwise connection information must be provided in some other way.
    /// </summary>
    [JsonPropertyName("is_integrated_security")]
    public bool IsIntegratedSecurity { get; init; } = false;


    /// <summary>
    /// Gets the login account name.
    /// </summary>
    [JsonPropertyName("user_name")]
    public string UserName { get; init; }


    /// <summary>
    /// Gets the password for the login account.
    /// </summary>
    [JsonPropertyName("user_password")]
    [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
    public string UserPassword { get; init; }


    /// <summary>
    /// Gets a value indicating whether the channel will be encrypted
    /// while bypassing walking the certificate chain to validate trust.
    /// </summary>
    [JsonPropertyName("trust_server_certificate")]
    public bool TrustServerCertificate { get; init; } = false;


    /// <summary>
    /// Gets the number of seconds to wait (default 15s) for login before continuing the attempt.
    /// Zero = No timeout (i.e. – infinite).
    /// </summary>
    [JsonPropertyName("connect_timeout")]
    public int ConnectTimeout { get; init; } = MsSqlDefaults.ConnectTimeout;


    /// <summary>
    /// Gets the number of seconds to wait for each query to finish (default 30s).
    /// Zero = No timeout (i.e. – infinite).
    /// </summary>
    [JsonPropertyName("command_timeout")]
    public int CommandTimeout { get; init; } = MsSqlDefaults.CommandTimeout;


    /// <summary>
    /// Gets a value indicating whether SQL Server uses SSL encryption for all data sent between the client and server
    /// if the server has a certificate installed.
    /// </summary>
    [JsonPropertyName("connection_encrypt")]
    [JsonConverter(typeof(JsonEnumConverter))]
    public MsSqlConnectionEncryptEnum ConnectionEncrypt { get; init; } = default;

    /// <summary>
    /// Fixes the source type for the shared base, whatever the file says.
    /// </summary>
    protected AbstractMsSqlSettingsDc() : base(SourceTypeEnum.MsSql) {}


    /// <inheritdoc />
    public override IEnumerable<JsonValidationResult> Validate(string path) =>
        base.Validate(path).Concat(ValidateImpl(path));

    private IEnumerable<JsonValidationResult> ValidateImpl(string path)
    {
        // Only null or empty fails. Whitespace is not rejected here, and the default is "." when
        // the key is absent.
        if (string.IsNullOrEmpty(DataSource))
        {
            yield return JsonValidationHelper.RequiredValueNotSpecified(path, DataSource_JsonProperty);
        }

        // A negative timeout fails; 0 is allowed and means no timeout.
        if (ConnectTimeout < 0)
        {
            yield return JsonValidationHelper.InvalidValueD(ConnectTimeout, DcStrings.ValidTimeoutSec, path, ConnectTimeout_JsonProperty);
        }

        if (CommandTimeout < 0)
        {
            yield return JsonValidationHelper.InvalidValueD(CommandTimeout, DcStrings.ValidTimeoutSec, path, CommandTimeout_JsonProperty);
        }

        // The user name is required only without integrated security. The password is never
        // required here.
        if (!IsIntegratedSecurity)
        {
            // user name. Empty ('') is not valid too.
            if (string.IsNullOrEmpty(UserName))
            {
                yield return JsonValidationHelper.RequiredValueNotSpecified(path, UserName_JsonProperty);
            }
        }

        // Runs last, after the connection checks, so an encryption error is listed at the end.
        foreach (JsonValidationResult vr in JsonValidationHelper.ValidateEnumValue(ConnectionEncrypt, path, ConnectionEncrypt_JsonProperty))
        {
            yield return vr;
        }
    }
}
