/*
 * Copies a PostgreSQL source's connection settings from a backup, restore or maintenance job into
 * a settable object. Each public constructor passes the job's CommonSettings to the protected one,
 * which copies ten values, including the connected database and the encoding. A null job or a null
 * CommonSettings throws there. Setting a property afterwards changes only this copy.
 */
using Tortevik.SqlBak3.App.Source.PgSql;
using Tortevik.Ssh.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.PgSql
{
    internal class PgSqlObjectsHandlerSettings : IPgSqlSettings
    {
        #region Constructors

        /// <summary>
        /// Takes any IPgSqlSettings, so derived classes can copy from other implementations as
        /// well.
        /// </summary>
        protected PgSqlObjectsHandlerSettings(IPgSqlSettings commonSettings)
        {
            this.PgSqlBinFolder = commonSettings.PgSqlBinFolder;
            this.Host = commonSettings.Host;
            this.Port = commonSettings.Port;
            this.ConnectedDatabase = commonSettings.ConnectedDatabase;
            this.UserName = commonSettings.UserName;
            this.UserPassword = commonSettings.UserPassword;
            this.ConnectTimeout = commonSettings.ConnectTimeout;
            this.CommandTimeout = commonSettings.CommandTimeout;
            this.SshTunnelSettings = commonSettings.SshTunnelSettings;

            this.Encoding = commonSettings.Encoding;
        }

        public PgSqlObjectsHandlerSettings(BackupJobPgSqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        public PgSqlObjectsHandlerSettings(RestoreJobPgSqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        public PgSqlObjectsHandlerSettings(MaintenanceJobPgSqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        #endregion


        #region Properties

        public string PgSqlBinFolder { get; set; }

        public string Host { get; set; }

        public int? Port { get; set; }

        public string ConnectedDatabase { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public int? ConnectTimeout { get; set; }

        public int? CommandTimeout { get; set; }


        public SshTunnelSettings SshTunnelSettings { get; set; }


        public string Encoding { get; set; }

        #endregion
    } // end of class
} // end of namespace
