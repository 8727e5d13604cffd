/*
 * Defines the base for restore-job settings, built the same way as the backup base. The
 * non-generic class holds the restore folder, the backups source id and the before/after restore
 * handler lists, and declares GetObjects and GetCommonSettings. The generic subclass stores the
 * per-object restore entries and the connection settings as required typed properties. It
 * implements both methods from them and derives the default name from the connection settings.
 */
using System.Collections.Generic;
using System.Linq;

using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.Common.Source;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.Common
{
    public abstract class AbstractRestoreJobSourceSettings : AbstractJobSourceSettings, IRestoreJobSourceSettings
    {
        #region Abstract methods

        public abstract IEnumerable<IObjectRestoreSettings> GetObjects();


        public abstract AbstractSourceCommonSettings GetCommonSettings();

        #endregion


        #region Constructors

        protected AbstractRestoreJobSourceSettings(SourceTypeEnum sourceType)
            : base(sourceType)
        { }

        #endregion


        #region Init-only properties

        /// <summary>
        /// BackupsSourceId, RestoreFolder and the handler lists are optional; none is checked or
        /// given a default here, so callers must allow for null.
        /// </summary>
        public string BackupsSourceId { get; init; }

        public string RestoreFolder { get; init; }


        public IEnumerable<IBeforeRestoreStartedEventHandlerSettings> BeforeRestoreStartedEventHandlers { get; init; }

        public IEnumerable<IAfterRestoreFinishedEventHandlerSettings> AfterRestoreFinishedEventHandlers { get; init; }

        #endregion
    } // end of class


    public abstract class AbstractRestoreJobSourceSettings<TSourceCommonSettings, TObjectRestoreSettings>
        : AbstractRestoreJobSourceSettings
        where TSourceCommonSettings : AbstractSourceCommonSettings
        where TObjectRestoreSettings : ObjectRestoreCommonSettings
    {
        #region Constructors

        protected AbstractRestoreJobSourceSettings(SourceTypeEnum sourceType)
            : base(sourceType)
        { }

        #endregion


        #region Init-only properties

        /// <summary>
        /// Each entry pairs a source name with a target name through ObjectRestoreCommonSettings.
        /// </summary>
        public required IEnumerable<TObjectRestoreSettings> ObjectRestoreSettings { get; init; }


        public required TSourceCommonSettings CommonSettings { get; init; }

        #endregion


        #region Properties

        protected override string DefaultName => this.CommonSettings.GetDefaultName();

        #endregion


        #region Methods

        /// <summary>
        /// The lazy Cast cannot fail on any element, because the type constraint makes each entry
        /// an IObjectRestoreSettings.
        /// </summary>
        public override IEnumerable<IObjectRestoreSettings> GetObjects()
            => this.ObjectRestoreSettings.Cast<IObjectRestoreSettings>();


        public override AbstractSourceCommonSettings GetCommonSettings()
            => this.CommonSettings;

        #endregion
    } // end of class
} // end of namespace
