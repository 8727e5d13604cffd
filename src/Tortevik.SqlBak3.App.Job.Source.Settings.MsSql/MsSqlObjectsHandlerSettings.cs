/*
 * Builds a separate, settable copy of a SQL Server source's connection settings from a backup,
 * restore or maintenance job's CommonSettings. Each public constructor forwards the job's
 * CommonSettings to the protected one, which copies eight connection values one by one. Because
 * the protected constructor takes any IMsSqlSettings, derived classes can copy from other
 * implementations too. Reassigning a property here does not change the job's settings.
 */
using System.Diagnostics.CodeAnalysis;

using Tortevik.SqlBak3.App.Source.MsSql;
using Tortevik.SqlBak3.Common.Source.MsSql;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MsSql
{
    internal class MsSqlObjectsHandlerSettings : IMsSqlSettings
    {
        #region Constructors

        /// <summary>
        /// SetsRequiredMembers tells the compiler these constructors assign the required
        /// DataSource, so callers need no object initializer. A null commonSettings, or job
        /// settings whose CommonSettings is null, throws here.
        /// </summary>
        [SetsRequiredMembers]
        protected MsSqlObjectsHandlerSettings(IMsSqlSettings commonSettings)
        {
            this.DataSource = commonSettings.DataSource;
            this.IsIntegratedSecurity = commonSettings.IsIntegratedSecurity;
            this.UserName = commonSettings.UserName;
            this.UserPassword = commonSettings.UserPassword;
            this.TrustServerCertificate = commonSettings.TrustServerCertificate;
            this.CommandTimeout = commonSettings.CommandTimeout;
            this.ConnectTimeout = commonSettings.ConnectTimeout;
            this.ConnectionEncrypt = commonSettings.ConnectionEncrypt;
        }

        [SetsRequiredMembers]
        public MsSqlObjectsHandlerSettings(BackupJobMsSqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        [SetsRequiredMembers]
        public MsSqlObjectsHandlerSettings(RestoreJobMsSqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        [SetsRequiredMembers]
        public MsSqlObjectsHandlerSettings(MaintenanceJobMsSqlSettings jobSettings)
            : this(jobSettings.CommonSettings)
        {
        }

        #endregion


        #region Properties

        /// <summary>
        /// Required, so an instance created any other way than through these constructors must name
        /// a data source.
        /// </summary>
        public required string DataSource { get; set; }

        public bool IsIntegratedSecurity { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public bool TrustServerCertificate { get; set; }

        public int ConnectTimeout { get; set; }

        public int CommandTimeout { get; set; }

        public MsSqlConnectionEncryptEnum ConnectionEncrypt { get; set; }

        #endregion
    } // end of class
} // end of namespace
