using Tortevik.SqlBak3.App.Job.Source.Settings.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MySql
{
    /// <summary>
    /// No MySQL-specific fields. Only Name comes from the common base.
    /// </summary>
    public class MySqlDatabaseBackupSettings : ObjectBackupCommonSettings
    {
    } // end of class
} // end of namespace
