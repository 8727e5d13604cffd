/*
 * Backup settings for SQL Server sources. It sets the source type to MsSql and adds thread count,
 * server-side compression, copy-only, checksum and verify-after-backup options to the shared
 * backup settings.
 */
using System.Collections.Generic;

using Tortevik.SqlBak3.App.Job.Source.Settings.Common;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MsSql;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.MsSql
{
    public sealed class BackupJobMsSqlSettings : AbstractBackupJobSourceSettings<MsSqlCommonSettings, MsSqlDatabaseBackupSettings>
    {
        #region Init-only properties

        /// <summary>
        /// Defaults to one thread; nothing here checks that the value is positive.
        /// </summary>
        public int BackupThreadsCount { get; init; } = 1;

        public MsSqlServerSideCompressionEnum ServerSideCompression { get; init; }


        /// <summary>
        /// Doesn't affect DIFFERENTIAL backup.
        /// More info in https://docs.microsoft.com/en-us/sql/relational-databases/backup-restore/copy-only-backups-sql-server
        /// </summary>
        public bool CopyOnly { get; init; }

        public bool EnableChecksum { get; init; }

        public bool VerifyAfterBackup { get; init; }

        #endregion


        #region Constructors

        /// <summary>
        /// The constructors chain: this one sets the source type, the next also stores the
        /// connection settings, and the last also stores the database list.
        /// </summary>
        public BackupJobMsSqlSettings()
            : base(SourceTypeEnum.MsSql)
        { }

        public BackupJobMsSqlSettings(MsSqlCommonSettings commonSettings)
            : this()
        {
            this.CommonSettings = commonSettings;
        }

        public BackupJobMsSqlSettings(MsSqlCommonSettings commonSettings, IEnumerable<MsSqlDatabaseBackupSettings> objectBackupSettings)
            : this(commonSettings)
        {
            this.ObjectBackupSettings = objectBackupSettings;
        }

        #endregion
    } // end of class
} // end of namespace
