/*
 * Holds the MySQL connection settings of a job source as init-only properties bound to JSON keys,
 * with defaults used when a key is absent, and checks them. Validate runs the base class checks
 * first and then appends this class's own checks lazily through Concat, so results come out
 * base-first and nothing is evaluated until the sequence is enumerated. Which credential field is
 * required depends on AuthMethod. An SSH tunnel block, when present, is validated under a path
 * nested below "ssh_tunnel".
 */
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Network;
using Tortevik.Utils.Json;
using System.Text.Json.Serialization;
using Tortevik.SqlBak3.Common.Source.MySql;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.MySql;

internal abstract class AbstractMySqlSettingsDc : AbstractJobSourceSettingsDc
{
   public const string MySqlBinFolder_JsonProperty = "mysql_bin_folder";
   public const string AuthMethod_JsonProperty = "auth_method";
   public const string LoginPath_JsonProperty = "login_path";
   public const string Host_JsonProperty = "host";
   public const string Port_JsonProperty = "port";
   public const string UserName_JsonProperty = "user_name";
   public const string UserPassword_JsonProperty = "user_password";
   public const string ConnectTimeout_JsonProperty = "connect_timeout";
   public const string CommandTimeout_JsonProperty = "command_timeout";
   public const string MaxPacketSize_JsonProperty = "max_packet_size";
   public const string SshTunnelSettings_JsonProperty = "ssh_tunnel";

   [JsonPropertyName(MySqlBinFolder_JsonProperty)]
   public string? MySqlBinFolder { get; init; } = null;

   [JsonPropertyName(AuthMethod_JsonProperty)]
   [JsonConverter(typeof(JsonEnumConverter))]
   public MySqlConnectionAuthEnum AuthMethod { get; init; } = MySqlConnectionAuthEnum.TemporaryFile;

   /// <summary>
   /// LoginPath and UserPassword go through JsonProtectedStringConverter with StringProtector, so
   /// their stored JSON form is decided by that converter rather than kept as plain text here.
   /// </summary>
   [JsonPropertyName(LoginPath_JsonProperty)]
   [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
   public string? LoginPath { get; init; } = null;

   [JsonPropertyName(Host_JsonProperty)]
   public string Host { get; init; } = "localhost";

   [JsonPropertyName(Port_JsonProperty)]
   public int Port { get; init; } = MySqlDefaults.Port;

   [JsonPropertyName(UserName_JsonProperty)]
   public string? UserName { get; init; } = null;

   [JsonPropertyName(UserPassword_JsonProperty)]
   [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
   public string? UserPassword { get; init; } = null;

   [JsonPropertyName(ConnectTimeout_JsonProperty)]
   public int ConnectTimeout { get; init; } = MySqlDefaults.ConnectTimeout;

   [JsonPropertyName(CommandTimeout_JsonProperty)]
   public int CommandTimeout { get; init; } = MySqlDefaults.CommandTimeout;

   /// <summary>
   /// 1024 * 1024 * 16 = 16,777,216 bytes, which lies within the 4,096 to 1,073,741,824 range that
   /// ValidateImpl checks.
   /// </summary>
   [JsonPropertyName(MaxPacketSize_JsonProperty)]
   public int MaxPacketSize { get; init; } = 1024 * 1024 * 16;

   [JsonPropertyName(SshTunnelSettings_JsonProperty)]
   public SshTunnelSettingsDc? SshTunnelSettings { get; init; } = null;

   /// <summary>
   /// Every subclass is fixed to the MySql source type.
   /// </summary>
   protected AbstractMySqlSettingsDc() : base(Tortevik.SqlBak3.Common.Source.SourceTypeEnum.MySql)
   { }

   public override IEnumerable<JsonValidationResult> Validate(string path)
   {
      return base.Validate(path).Concat(ValidateImpl(path));
   }

   /// <summary>
   /// As an iterator, this reports each problem as a separate result, so one pass lists every error
   /// instead of stopping at the first.
   /// </summary>
   private IEnumerable<JsonValidationResult> ValidateImpl(string path)
   {
      // Only LoginPath and TemporaryFile are handled, so any other AuthMethod value requires
      // neither LoginPath nor UserName here.
      switch (AuthMethod)
      {
         case MySqlConnectionAuthEnum.LoginPath:
            if (string.IsNullOrWhiteSpace(LoginPath))
            {
               yield return JsonValidationHelper.RequiredValueNotSpecified(path, LoginPath_JsonProperty);
            }

            break;

         case MySqlConnectionAuthEnum.TemporaryFile:
            if (string.IsNullOrWhiteSpace(UserName))
            {
               yield return JsonValidationHelper.RequiredValueNotSpecified(path, UserName_JsonProperty);
            }

            break;
      }

      // Uri.CheckHostName gives Unknown for an empty string or text that is neither a DNS name nor
      // an IPv4 or IPv6 address; the default "localhost" passes as a DNS name.
      if (Uri.CheckHostName(Host) == UriHostNameType.Unknown)
      {
         yield return JsonValidationHelper.InvalidValue(Host, path, Host_JsonProperty);
      }

      foreach (var vr in JsonValidationHelper.ValidateRange(Port, 1, 65535, path, Port_JsonProperty))
      {
         yield return vr;
      }

      // Only negative values are rejected; zero passes this check.
      if (ConnectTimeout < 0)
      {
         yield return JsonValidationHelper.InvalidValueD(ConnectTimeout, DcStrings.ValidTimeoutSec, path, ConnectTimeout_JsonProperty);
      }

      if (CommandTimeout < 0)
      {
         yield return JsonValidationHelper.InvalidValueD(CommandTimeout, DcStrings.ValidTimeoutSec, path, CommandTimeout_JsonProperty);
      }

      // The bounds passed are 4 * 1024 = 4,096 and 1024 * 1024 * 1024 = 1,073,741,824 bytes.
      foreach (var vr in JsonValidationHelper.ValidateRange(MaxPacketSize, 4 * 1024, 1024 * 1024 * 1024, path, MaxPacketSize_JsonProperty))
      {
         yield return vr;
      }

      if (SshTunnelSettings != null)
      {
         // CombineJsonPath nests the path so that tunnel errors point at the ssh_tunnel key.
         foreach (var vr in SshTunnelSettings.Validate(JsonValidationHelper.CombineJsonPath(path, SshTunnelSettings_JsonProperty)))
         {
            yield return vr;
         }
      }
   }
}
