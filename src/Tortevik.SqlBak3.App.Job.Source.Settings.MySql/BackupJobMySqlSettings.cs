/*
 * Backup settings for MySQL sources: sets the source type to MySql, binds the MySQL connection and
 * database entry types, and adds dump options that have public setters. The constructors chain,
 * adding first the connection settings and then the database list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MySql
{
    public class BackupJobMySqlSettings : AbstractBackupJobSourceSettings<MySqlCommonSettings, MySqlDatabaseBackupSettings>
    {
        public BackupJobMySqlSettings()
            : base(SourceTypeEnum.MySql)
        {
        }

        public BackupJobMySqlSettings(MySqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public BackupJobMySqlSettings(MySqlCommonSettings commonSettings, IEnumerable<MySqlDatabaseBackupSettings> objectBackupSettings)
            : this(commonSettings)
        {
            this.ObjectBackupSettings = objectBackupSettings;
        }


        /// <summary>
        /// These options are nullable, so an unset option can be told apart from false. Unlike the
        /// inherited settings, they can still be changed after construction.
        /// </summary>
        public bool? IncludeColumnStatistics { get; set; }

        public bool? IncludeEvents { get; set; }

        public bool? WriteHexAsBlob { get; set; }

        public bool? LockTables { get; set; }

        public bool? UseSingleTransaction { get; set; }

        public string DefaultCharacterSet { get; set; }
    } // end of class
} // end of namespace
