/*
 * Restore settings for SQL Server: sets the source type to MsSql, binds the database restore
 * entries and connection settings, and adds CloseConnections. The constructors chain, adding first
 * the connection settings and then the restore list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MsSql
{
    public class RestoreJobMsSqlSettings : AbstractRestoreJobSourceSettings<MsSqlCommonSettings, MsSqlDatabaseRestoreSettings>
    {
        #region Init-only properties

        public bool CloseConnections { get; init; }

        #endregion


        #region Constructors

        public RestoreJobMsSqlSettings()
            : base(SourceTypeEnum.MsSql)
        { }

        public RestoreJobMsSqlSettings(MsSqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public RestoreJobMsSqlSettings(MsSqlCommonSettings commonSettings, IEnumerable<MsSqlDatabaseRestoreSettings> objectRestoreSettings)
            : this(commonSettings)
        {
            this.ObjectRestoreSettings = objectRestoreSettings;
        }

        #endregion
    } // end of class
} // end of namespace
