/*
 * Describes one object to restore by a required source name and a required target name, both set
 * in the object initializer.
 */
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.Common
{
    public class ObjectRestoreCommonSettings : IObjectRestoreSettings
    {
        #region Init-only properties

        public required string SourceName { get; init; }

        public required string TargetName { get; init; }

        #endregion
    } // end of class
} // end of namespace
