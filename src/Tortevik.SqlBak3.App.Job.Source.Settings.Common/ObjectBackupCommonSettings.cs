/*
 * Holds the one setting every per-object backup entry shares, a required Name; database-specific
 * entry types derive from it.
 */
using Tortevik.SqlBak3.App.Job.Common.BackupJob;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.Common
{
    public class ObjectBackupCommonSettings : IObjectBackupSettings
    {
        #region Init-only properties

        public required string Name { get; init; }

        #endregion
    } // end of class
} // end of namespace
