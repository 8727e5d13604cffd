/*
 * Connection settings for a MySQL source: client tools folder, authentication method, login path,
 * host, port, credentials, timeouts, packet size and an optional SSH tunnel, plus a default job
 * name.
 */
using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.App.Source.MySql;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.Ssh.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MySql
{
    public class MySqlCommonSettings : AbstractSourceCommonSettings, IMySqlSettings
    {
        #region Init-only properties

        public string MySqlBinFolder { get; init; }


        public MySqlConnectionAuthEnum? AuthMethod { get; init; }

        public string LoginPath { get; init; }


        public string Host { get; init; }

        public int? Port { get; init; }

        public string UserName { get; init; }

        public string UserPassword { get; init; }

        public int? ConnectTimeout { get; init; }

        public int? CommandTimeout { get; init; }

        public int? MaxPacketSize { get; init; }


        public SshTunnelSettings SshTunnelSettings { get; init; }

        #endregion


        #region Methods for internal use

        internal override string GetDefaultName()
        {
            // Only null falls back: a null Host and null Port give "localhost:3306", while an
            // empty Host stays empty and gives ":3306". With UserName " root " the name becomes
            // "localhost:3306 (root)"; the user is added whenever it is non-blank, whatever
            // AuthMethod is.
            var name = $"{this.Host ?? "localhost"}:{this.Port ?? 3306:d}";

            if (!string.IsNullOrWhiteSpace(this.UserName))
                name += " (" + this.UserName.Trim() + ")";

            return name;
        }

        #endregion
    } // end of class
} // end of namespace
