/*
 * Maintenance-job settings for MySQL: binds the maintenance base to MySqlCommonSettings and sets
 * the source type to MySql. The constructors chain, adding first the connection settings and then
 * the handler list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MySql
{
    public class MaintenanceJobMySqlSettings : AbstractMaintenanceJobSourceSettings<MySqlCommonSettings>
    {
        public MaintenanceJobMySqlSettings()
            : base(SourceTypeEnum.MySql)
        {
        }

        public MaintenanceJobMySqlSettings(MySqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public MaintenanceJobMySqlSettings(MySqlCommonSettings commonSettings, IEnumerable<IMaintenanceHandlerSettings> maintenanceHandlers)
            : this(commonSettings)
        {
            this.MaintenanceHandlers = maintenanceHandlers;
        }
    } // end of class
} // end of namespace
