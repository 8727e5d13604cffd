/*
 * Copies a MySQL source's connection settings out of a backup, restore or maintenance job into a
 * separate object. Each public constructor passes the job's CommonSettings to the protected one,
 * which copies eleven values; a null job or a null CommonSettings throws there.
 */
using Tortevik.SqlBak3.App.Source.MySql;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.Ssh.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MySql
{
    internal class MySqlObjectsHandlerSettings : IMySqlSettings
    {
        #region Constructors

        /// <summary>
        /// Takes any IMySqlSettings, so derived classes can copy from other implementations as
        /// well.
        /// </summary>
        protected MySqlObjectsHandlerSettings(IMySqlSettings commonSettings)
        {
            this.MySqlBinFolder = commonSettings.MySqlBinFolder;
            this.AuthMethod = commonSettings.AuthMethod;
            this.LoginPath = commonSettings.LoginPath;
            this.Host = commonSettings.Host;
            this.Port = commonSettings.Port;
            this.UserName = commonSettings.UserName;
            this.UserPassword = commonSettings.UserPassword;
            this.ConnectTimeout = commonSettings.ConnectTimeout;
            this.CommandTimeout = commonSettings.CommandTimeout;
            this.MaxPacketSize = commonSettings.MaxPacketSize;
            this.SshTunnelSettings = commonSettings.SshTunnelSettings;
        }

        public MySqlObjectsHandlerSettings(BackupJobMySqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        public MySqlObjectsHandlerSettings(RestoreJobMySqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        public MySqlObjectsHandlerSettings(MaintenanceJobMySqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        #endregion


        #region Properties

        /// <summary>
        /// Most properties have setters, so the copy can be changed without touching the job's
        /// settings. AuthMethod and LoginPath are get-only and keep the values copied in the
        /// constructor.
        /// </summary>
        public string MySqlBinFolder { get; set; }


        public MySqlConnectionAuthEnum? AuthMethod { get; }

        public string LoginPath { get; }


        public string Host { get; set; }

        public int? Port { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public int? ConnectTimeout { get; set; }

        public int? CommandTimeout { get; set; }

        public int? MaxPacketSize { get; set; }


        public SshTunnelSettings SshTunnelSettings { get; set; }

        #endregion
    } // end of class
} // end of namespace
