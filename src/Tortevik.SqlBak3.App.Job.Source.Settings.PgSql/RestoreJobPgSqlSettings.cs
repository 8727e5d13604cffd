/*
 * Restore settings for PostgreSQL: sets the source type to PgSql and binds the PostgreSQL
 * connection and database restore types. The constructors chain, adding first the connection
 * settings and then the restore list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.PgSql
{
    public class RestoreJobPgSqlSettings : AbstractRestoreJobSourceSettings<PgSqlCommonSettings, PgSqlDatabaseRestoreSettings>
    {
        public RestoreJobPgSqlSettings()
            : base(SourceTypeEnum.PgSql)
        {
        }

        public RestoreJobPgSqlSettings(PgSqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public RestoreJobPgSqlSettings(PgSqlCommonSettings commonSettings, IEnumerable<PgSqlDatabaseRestoreSettings> objectRestoreSettings)
            : this(commonSettings)
        {
            this.ObjectRestoreSettings = objectRestoreSettings;
        }
    } // end of class
} // end of namespace
