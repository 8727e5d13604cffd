/*
 * Restore settings for MySQL: sets the source type to MySql and binds the MySQL connection and
 * database restore types. The constructors chain, adding first the connection settings and then
 * the restore list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MySql
{
    public class RestoreJobMySqlSettings : AbstractRestoreJobSourceSettings<MySqlCommonSettings, MySqlDatabaseRestoreSettings>
    {
        public RestoreJobMySqlSettings()
            : base(SourceTypeEnum.MySql)
        {
        }

        public RestoreJobMySqlSettings(MySqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public RestoreJobMySqlSettings(MySqlCommonSettings commonSettings, IEnumerable<MySqlDatabaseRestoreSettings> objectRestoreSettings)
            : this(commonSettings)
        {
            this.ObjectRestoreSettings = objectRestoreSettings;
        }
    } // end of class
} // end of namespace
