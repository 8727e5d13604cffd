/*
 * Defines the base for maintenance-job settings: a required list of maintenance handlers plus the
 * source's connection settings. The generic subclass keeps the connection settings in a typed
 * required property, returns them from GetCommonSettings and builds the default job name from
 * them. Unlike the backup and restore bases, there is no per-object list.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Common.MaintenanceJob;
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.Common
{
    public abstract class AbstractMaintenanceJobSourceSettings : AbstractJobSourceSettings, IMaintenanceJobSourceSettings
    {
        #region Init-only properties

        /// <summary>
        /// Required, so every initializer must supply it; the list itself may still be empty.
        /// </summary>
        public required IEnumerable<IMaintenanceHandlerSettings> MaintenanceHandlers { get; init; }

        #endregion


        #region Methods

        public abstract AbstractSourceCommonSettings GetCommonSettings();

        #endregion


        #region Constructors

        protected AbstractMaintenanceJobSourceSettings(SourceTypeEnum sourceType)
            : base(sourceType)
        {
        }

        #endregion
    } // end of class


    public abstract class AbstractMaintenanceJobSourceSettings<TSourceCommonSettings>
        : AbstractMaintenanceJobSourceSettings
        where TSourceCommonSettings : AbstractSourceCommonSettings
    {
        #region Constructors

        protected AbstractMaintenanceJobSourceSettings(SourceTypeEnum sourceType)
            : base(sourceType)
        { }

        #endregion


        #region Properties

        /// <summary>
        /// Relies on CommonSettings being set, because a null value makes this throw.
        /// </summary>
        protected override string DefaultName => this.CommonSettings.GetDefaultName();

        #endregion


        #region Init-only properties

        public required TSourceCommonSettings CommonSettings { get; init; }

        #endregion


        #region Methods

        public override AbstractSourceCommonSettings GetCommonSettings()
            => this.CommonSettings;

        #endregion
    } // end of class
} // end of namespace
