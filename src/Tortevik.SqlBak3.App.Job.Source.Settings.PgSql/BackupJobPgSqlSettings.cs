/*
 * Backup settings for PostgreSQL: sets the source type to PgSql and binds the PostgreSQL
 * connection and database entry types. The constructors chain, adding first the connection
 * settings and then the database list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.PgSql
{
    public class BackupJobPgSqlSettings : AbstractBackupJobSourceSettings<PgSqlCommonSettings, PgSqlDatabaseBackupSettings>
    {
        public BackupJobPgSqlSettings()
            : base(SourceTypeEnum.PgSql)
        {
        }

        public BackupJobPgSqlSettings(PgSqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public BackupJobPgSqlSettings(PgSqlCommonSettings commonSettings, IEnumerable<PgSqlDatabaseBackupSettings> objectBackupSettings)
            : this(commonSettings)
        {
            this.ObjectBackupSettings = objectBackupSettings;
        }
    } // end of class
} // end of namespace
