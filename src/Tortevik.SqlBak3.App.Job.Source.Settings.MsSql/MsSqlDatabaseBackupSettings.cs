using Tortevik.SqlBak3.App.Job.Source.Settings.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MsSql
{
    /// <summary>
    /// Adds nothing to the common backup settings. Only Name is required.
    /// </summary>
    public class MsSqlDatabaseBackupSettings : ObjectBackupCommonSettings
    {
    } // end of class
} // end of namespace
