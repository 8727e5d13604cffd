/*
 * Holds the PostgreSQL connection settings of a job source with defaults of localhost, port 5432,
 * database template1, connect timeout 15 and command timeout 30. Validate chains the base checks
 * with this class's own lazy checks. Those cover encoding, host, port, timeouts and an optional
 * SSH tunnel block.
 */
using Tortevik.SqlBak3.App.SqlBakCli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Network;
using Tortevik.SqlBak3.App.SqlBakCli.DC.Validation;
using Tortevik.SqlBak3.Common.Source.PgSql;
using Tortevik.Utils.Json;
using System.Text.Json.Serialization;

namespace Tortevik.SqlBak3.App.SqlBakCli.DC.Source.PgSql;

internal abstract class AbstractPgSqlSettingsDc : AbstractJobSourceSettingsDc
{
   public const string PgSqlBinFolder_JsonProperty = "postgresql_bin_folder";
   public const string Host_JsonProperty = "host";
   public const string Port_JsonProperty = "port";
   public const string UserName_JsonProperty = "user_name";
   public const string UserPassword_JsonProperty = "user_password";
   public const string DatabaseName_JsonProperty = "connected_database";
   public const string ConnectTimeout_JsonProperty = "connect_timeout";
   public const string CommandTimeout_JsonProperty = "command_timeout";
   public const string Encoding_JsonProperty = "encoding";
   public const string SshTunnelSettings_JsonProperty = "ssh_tunnel";

   [JsonPropertyName(PgSqlBinFolder_JsonProperty)]
   public string? PgSqlBinFolder { get; init; } = null;

   [JsonPropertyName(Host_JsonProperty)]
   public string Host { get; init; } = "localhost";

   [JsonPropertyName(Port_JsonProperty)]
   public int Port { get; init; } = 5432;

   [JsonPropertyName(UserName_JsonProperty)]
   public string? UserName { get; init; } = null;

   [JsonPropertyName(UserPassword_JsonProperty)]
   [JsonConverter(typeof(JsonProtectedStringConverter<StringProtector>))]
   public string? UserPassword { get; init; } = null;

   /// <summary>
   /// The default template1 applies only when the key is missing, and ValidateImpl never checks
   /// this value.
   /// </summary>
   [JsonPropertyName(DatabaseName_JsonProperty)]
   public string? ConnectedDatabase { get; init; } = "template1";

   [JsonPropertyName(ConnectTimeout_JsonProperty)]
   public int ConnectTimeout { get; init; } = 15;

   [JsonPropertyName(CommandTimeout_JsonProperty)]
   public int CommandTimeout { get; init; } = 30;

   [JsonPropertyName(Encoding_JsonProperty)]
   public string? Encoding { get; init; } = null;

   [JsonPropertyName(SshTunnelSettings_JsonProperty)]
   public SshTunnelSettingsDc? SshTunnelSettings { get; init; } = null;

   protected AbstractPgSqlSettingsDc() : base(Tortevik.SqlBak3.Common.Source.SourceTypeEnum.PgSql)
   { }

   public override IEnumerable<JsonValidationResult> Validate(string path)
   {
      return base.Validate(path).Concat(ValidateImpl(path));
   }

   private IEnumerable<JsonValidationResult> ValidateImpl(string path)
   {
      // A null Encoding means none was set, so no encoding check runs.
      if (Encoding != null)
      {
         // The lookup matches WinName by exact, case-sensitive string equality against the entries
         // from PgSqlDefaults.EnumerateCharSets.
         var charSet = PgSqlDefaults.EnumerateCharSets().FirstOrDefault(x => x.WinName == Encoding);
         // A result with both names null is treated as no match, so the encoding is reported as
         // invalid.
         if (charSet.PgName == null && charSet.WinName == null)
         {
            yield return JsonValidationHelper.InvalidValue(Encoding, path, Encoding_JsonProperty);
         }
         else if (charSet.PgName == null)
         {
            // The name is known by its WinName but has no PgName, so it is reported as unsupported
            // rather than invalid.
            yield return JsonValidationHelper.UnsupportedValue(Encoding, path, Encoding_JsonProperty);
         }
      }

      if (Uri.CheckHostName(Host) == UriHostNameType.Unknown)
      {
         yield return JsonValidationHelper.InvalidValue(Host, path, Host_JsonProperty);
      }

      foreach (var vr in JsonValidationHelper.ValidateRange(Port, 1, 65535, path, Port_JsonProperty))
      {
         yield return vr;
      }

      // As in the MySQL settings, only negative timeouts are rejected.
      if (ConnectTimeout < 0)
      {
         yield return JsonValidationHelper.InvalidValueD(ConnectTimeout, DcStrings.ValidTimeoutSec, path, ConnectTimeout_JsonProperty);
      }

      if (CommandTimeout < 0)
      {
         yield return JsonValidationHelper.InvalidValueD(CommandTimeout, DcStrings.ValidTimeoutSec, path, CommandTimeout_JsonProperty);
      }

      if (SshTunnelSettings != null)
      {
         // Tunnel errors are reported under the path nested below ssh_tunnel.
         foreach (var vr in SshTunnelSettings.Validate(JsonValidationHelper.CombineJsonPath(path, SshTunnelSettings_JsonProperty)))
         {
            yield return vr;
         }
      }
   }
}
