/*
 * Restore settings for one SQL Server database: adds an optional list of logical-to-physical file
 * name pairs to the source and target names.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Source.Settings.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MsSql
{
    public class MsSqlDatabaseRestoreSettings : ObjectRestoreCommonSettings
    {
        #region Init-only properties

        public IEnumerable<MsSqlDatabaseFileSettings> DatabaseFileSettings { get; init; }

        #endregion
    } // end of class
} // end of namespace
