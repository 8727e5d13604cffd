/*
 * Compile-time defaults for SQL Server source settings: connection and command timeouts, data
 * source, security and encryption, plus nested Backup and Restore groups. Because these are const,
 * their values are copied into calling assemblies at compile time, so a changed value takes effect
 * there only after those assemblies are rebuilt.
 */
namespace Tortevik.SqlBak3.Common.Source.MsSql
{
    public static class MsSqlDefaults
    {
        #region Properties

        public const int ConnectTimeout = 15;

        public const int CommandTimeout = 30;

        public const string DataSource = @".";

        public const bool IsIntegratedSecurity = false;

        public const bool TrustServerCertificate = false;

        public const MsSqlConnectionEncryptEnum ConnectionEncrypt = MsSqlConnectionEncryptEnum.Mandatory;

        /// <summary>
        /// Backup-only defaults, reached as MsSqlDefaults.Backup, separate from the connection
        /// values above.
        /// </summary>
        public static class Backup
        {
            public const bool CopyOnly = false;

            public const int BackupThreadsCount = 1;

            public const MsSqlServerSideCompressionEnum ServerSideCompression = MsSqlServerSideCompressionEnum.ServerDefault;

            public const bool EnableChecksum = false;

            public const bool VerifyAfterBackup = false;
        }

        public static class Restore
        {
            public const bool CloseConnections = true;
        }

        #endregion
    }
}
