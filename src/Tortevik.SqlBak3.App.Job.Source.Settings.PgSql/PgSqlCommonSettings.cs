/*
 * Connection settings for a PostgreSQL source: client tools folder, host, port, credentials,
 * timeouts, an optional SSH tunnel, the database to connect to and an encoding, plus a default job
 * name.
 */
using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.App.Source.PgSql;
using Tortevik.Ssh.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.PgSql
{
    public class PgSqlCommonSettings : AbstractSourceCommonSettings, IPgSqlSettings
    {
        #region Init-only properties

        public string PgSqlBinFolder { get; init; }

        public string Host { get; init; }

        public int? Port { get; init; }

        public string UserName { get; init; }

        public string UserPassword { get; init; }

        public int? ConnectTimeout { get; init; }

        public int? CommandTimeout { get; init; }


        public SshTunnelSettings SshTunnelSettings { get; init; }


        public string ConnectedDatabase { get; init; }

        public string Encoding { get; init; }

        #endregion


        #region Methods for internal use

        internal override string GetDefaultName()
        {
            // Falls back only on null. Host "db1" with no port gives "db1:5432", and a non-blank
            // UserName " postgres " adds " (postgres)". ConnectedDatabase and Encoding don't
            // affect the name.
            var name = $"{this.Host ?? "localhost"}:{this.Port ?? 5432:d}";

            if (!string.IsNullOrWhiteSpace(this.UserName))
                name += " (" + this.UserName.Trim() + ")";

            return name;
        }

        #endregion
    } // end of class
} // end of namespace
