/*
 * Maintenance-job settings for SQL Server: binds the maintenance base to MsSqlCommonSettings and
 * sets the source type to MsSql. The constructors chain, each one adding one more value: first the
 * connection settings, then the handler list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MsSql
{
    public class MaintenanceJobMsSqlSettings : AbstractMaintenanceJobSourceSettings<MsSqlCommonSettings>
    {
        public MaintenanceJobMsSqlSettings()
            : base(SourceTypeEnum.MsSql)
        { }

        public MaintenanceJobMsSqlSettings(MsSqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public MaintenanceJobMsSqlSettings(MsSqlCommonSettings commonSettings, IEnumerable<IMaintenanceHandlerSettings> maintenanceHandlers)
            : this(commonSettings)
        {
            this.MaintenanceHandlers = maintenanceHandlers;
        }
    } // end of class
} // end of namespace
