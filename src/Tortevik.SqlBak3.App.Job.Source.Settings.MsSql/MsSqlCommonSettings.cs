/*
 * Connection settings for a SQL Server source, with defaults for the data source and both
 * timeouts, plus a default job name built from them.
 */
using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.App.Source.MsSql;
using Tortevik.SqlBak3.Common.Source.MsSql;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MsSql
{
    public class MsSqlCommonSettings : AbstractSourceCommonSettings, IMsSqlSettings
    {
        #region Init-only properties

        public string DataSource { get; init; } = ".";

        public bool IsIntegratedSecurity { get; init; }


        public string UserName { get; init; }

        public string UserPassword { get; init; }


        public bool TrustServerCertificate { get; init; }


        public int ConnectTimeout { get; init; } = MsSqlDefaults.ConnectTimeout;

        public int CommandTimeout { get; init; } = MsSqlDefaults.CommandTimeout;

        public MsSqlConnectionEncryptEnum ConnectionEncrypt { get; init; }

        #endregion


        #region Methods for internal use

        /// <summary>
        /// Example: a DataSource of " . " with SQL login "sa" gives "Default instance (sa)", and
        /// "srv\SQL1" with integrated security gives "srv\SQL1". Only the "." test is trimmed and
        /// lower-cased; other names keep their case. The user name is added only for non-integrated
        /// logins with a non-blank name. A null DataSource makes Trim throw.
        /// </summary>
        internal override string GetDefaultName()
        {
            var instance = this.DataSource.Trim().ToLower() switch
            {
                "." => "Default instance",
                _ => this.DataSource.Trim(),
            };
            var name = instance;

            if (!this.IsIntegratedSecurity
                && !string.IsNullOrWhiteSpace(this.UserName)
                )
                name += " (" + this.UserName.Trim() + ")";

            return name;
        }

        #endregion
    } // end of class
} // end of namespace
