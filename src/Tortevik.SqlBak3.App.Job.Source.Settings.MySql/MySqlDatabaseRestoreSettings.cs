using Tortevik.SqlBak3.App.Job.Source.Settings.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MySql
{
    /// <summary>
    /// No MySQL-specific fields. SourceName and TargetName come from the base.
    /// </summary>
    public class MySqlDatabaseRestoreSettings : ObjectRestoreCommonSettings
    {
    } // end of class
} // end of namespace
