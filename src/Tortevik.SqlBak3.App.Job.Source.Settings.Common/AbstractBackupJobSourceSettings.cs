/*
 * Defines the settings base that each database-specific backup job derives from. The non-generic
 * class holds the settings shared by all sources: the object-type list, exclude filters, backup
 * folder and the three event-handler lists. It leaves the object list and the connection settings
 * to two abstract methods. The generic subclass stores those two as required, typed init-only
 * properties, answers GetObjects and GetCommonSettings from them, and builds the job's default
 * name from the connection settings. The values here are set once, through constructors or object
 * initializers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tortevik.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.Common
{
    #pragma warning disable S2218 // Attributes should not be inherited
    public abstract class AbstractBackupJobSourceSettings : AbstractJobSourceSettings, IBackupJobSourceSettings
    {
        #region Abstract methods

        public abstract IEnumerable<IObjectBackupSettings> GetObjects();

        public abstract AbstractSourceCommonSettings GetCommonSettings();

        #endregion


        #region Constructors

        protected AbstractBackupJobSourceSettings(SourceTypeEnum sourceType)
            : base(sourceType)
        {
        }

        #endregion


        #region Init-only properties with logic

        private SourceObjectTypeEnum[] _objectTypes;
        public IEnumerable<SourceObjectTypeEnum> ObjectTypes
        {
            get => _objectTypes;
            init
            {
                // A null list stays null; it is not turned into an empty array.
                if (value is null)
                    _objectTypes = null;
                else
                {
                    // FirstOrDefault over the nullable cast gives null when every type belongs to
                    // SourceType. Without the cast it would return the enum's default value, which
                    // could not be told apart from a real invalid entry. SourceType is read when
                    // the initializer runs, and that is after the constructor has passed it to the
                    // base.
                    var invalidType = value.Where(p => p.GetSourceType() != this.SourceType).Cast<SourceObjectTypeEnum?>().FirstOrDefault();

                    if (invalidType != null)
                        throw new DevException($"Object type {invalidType} not compatible with {this.SourceType}.");

                    // Duplicates are dropped and the result is stored as an array, so [A, A, B]
                    // becomes [A, B], and later changes to the caller's collection don't show
                    // here.
                    _objectTypes = value.Distinct().ToArray();
                }
            }
        }

        #endregion


        #region Init-only properties

        /// <summary>
        /// The filters, the folder and the handler lists are optional: nothing here checks them or
        /// supplies a default, so each may be null.
        /// </summary>
        public IEnumerable<IObjectFilter> ExcludeFilters { get; init; }

        public string BackupFolder { get; init; }

        public IEnumerable<IBeforeBackupStartedEventHandlerSettings> BeforeBackupStartedEventHandlers { get; init; }

        public IEnumerable<IAfterBackupFinishedEventHandlerSettings> AfterBackupFinishedEventHandlers { get; init; }

        public IEnumerable<IAfterUploadsFinishedEventHandlerSettings> AfterUploadsFinishedEventHandlers { get; init; }

        #endregion
    }
    #pragma warning restore S2218 // Attributes should not be inherited


    public abstract class AbstractBackupJobSourceSettings<TSourceCommonSettings, TObjectBackupSettings>
        : AbstractBackupJobSourceSettings
        where TSourceCommonSettings : AbstractSourceCommonSettings
        where TObjectBackupSettings : ObjectBackupCommonSettings
    {
        #region Constructors

        protected AbstractBackupJobSourceSettings(SourceTypeEnum sourceType)
            : base(sourceType)
        { }

        #endregion


        #region Properties

        /// <summary>
        /// The name comes straight from CommonSettings.GetDefaultName, so a null CommonSettings
        /// makes this throw NullReferenceException.
        /// </summary>
        protected override string DefaultName => this.CommonSettings.GetDefaultName();

        #endregion


        #region Init-only properties

        public required IEnumerable<TObjectBackupSettings> ObjectBackupSettings { get; init; }


        public required TSourceCommonSettings CommonSettings { get; init; }

        #endregion


        #region Methods

        /// <summary>
        /// Cast is lazy and cannot fail on any element, since TObjectBackupSettings derives from
        /// ObjectBackupCommonSettings, which implements IObjectBackupSettings. The result reads
        /// ObjectBackupSettings each time it is enumerated.
        /// </summary>
        public override IEnumerable<IObjectBackupSettings> GetObjects()
            => this.ObjectBackupSettings.Cast<IObjectBackupSettings>();

        public override AbstractSourceCommonSettings GetCommonSettings()
            => this.CommonSettings;

        #endregion
    } // end of class
} // end of namespace
