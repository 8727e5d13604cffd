/*
 * Exposes MySQL source settings: the client program folder, authentication method, login path or
 * host, port and credentials, connect and command timeouts, packet size and an optional SSH
 * tunnel.
 */
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.Ssh.Common;

namespace Tortevik.SqlBak3.App.Source.MySql;

public interface IMySqlSettings : ISourceSettingsBase
{
  string MySqlBinFolder { get; }
  MySqlConnectionAuthEnum? AuthMethod { get; }
  string? LoginPath { get; }
  string? Host { get; }
  int? Port { get; }
  string? UserName { get; }
  string? UserPassword { get; }
  int? ConnectTimeout { get; }
  int? CommandTimeout { get; }
  int? MaxPacketSize { get; }
  SshTunnelSettings? SshTunnelSettings { get; }
}
