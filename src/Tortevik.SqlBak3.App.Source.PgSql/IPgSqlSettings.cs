/*
 * Settings for one PostgreSQL source: the client tools folder, server address and login, optional
 * port and timeouts, an SSH tunnel, the database to connect to, and the encoding.
 */
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.Ssh.Common;

namespace Tortevik.SqlBak3.App.Source.PgSql;

public interface IPgSqlSettings : ISourceSettingsBase
{
  string PgSqlBinFolder { get; }
  string Host { get; }
  int? Port { get; }
  string UserName { get; }
  string UserPassword { get; }
  int? ConnectTimeout { get; }
  int? CommandTimeout { get; }
  SshTunnelSettings? SshTunnelSettings { get; }
  string ConnectedDatabase { get; }
  string Encoding { get; }
}
