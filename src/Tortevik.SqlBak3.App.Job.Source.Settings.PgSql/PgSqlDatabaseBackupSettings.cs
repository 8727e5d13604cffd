using Tortevik.SqlBak3.App.Job.Source.Settings.Common;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.PgSql
{
    /// <summary>
    /// No PostgreSQL-specific fields. Only Name comes from the common base.
    /// </summary>
    public class PgSqlDatabaseBackupSettings : ObjectBackupCommonSettings
    {
    } // end of class
} // end of namespace
