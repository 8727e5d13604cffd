/*
 * Maintenance-job settings for PostgreSQL: binds the maintenance base to PgSqlCommonSettings and
 * sets the source type to PgSql. The constructors chain, adding first the connection settings and
 * then the handler list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.PgSql
{
    public class MaintenanceJobPgSqlSettings : AbstractMaintenanceJobSourceSettings<PgSqlCommonSettings>
    {
        public MaintenanceJobPgSqlSettings()
            : base(SourceTypeEnum.PgSql)
        {
        }

        public MaintenanceJobPgSqlSettings(PgSqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public MaintenanceJobPgSqlSettings(PgSqlCommonSettings commonSettings, IEnumerable<IMaintenanceHandlerSettings> maintenanceHandlers)
            : this(commonSettings)
        {
            this.MaintenanceHandlers = maintenanceHandlers;
        }
    } // end of class
} // end of namespace
