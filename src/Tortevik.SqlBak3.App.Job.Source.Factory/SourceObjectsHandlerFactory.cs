/*
 * Routes job source settings to the SQL Server, MySQL or PostgreSQL code path by their concrete
 * type, and builds what that engine needs: an objects handler, per-object backup parameters,
 * per-object restore parameters, or a restore folder. The public methods only dispatch. The nested
 * static classes MsSql, MySql and PgSql do the work, and each receives the factory so it can use
 * its shared service provider. Handlers are created through ActivatorUtilities with that provider.
 * Folders come from a chain of candidates: the job's own folder, the engine's app-settings folder,
 * then the application's default temp folder for that engine. Settings types that no arm matches
 * end in a DevException.
 */
using Microsoft.Extensions.DependencyInjection;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.Job.Common;
using Tortevik.SqlBak3.App.Job.Common.BackupJob;
using Tortevik.SqlBak3.App.Job.Common.Factory;
using Tortevik.SqlBak3.App.Job.Common.RestoreJob;
using Tortevik.SqlBak3.App.Job.Common.Source;
using Tortevik.SqlBak3.App.Job.Source.Settings.MsSql;
using Tortevik.SqlBak3.App.Job.Source.Settings.MySql;
using Tortevik.SqlBak3.App.Job.Source.Settings.PgSql;
using Tortevik.SqlBak3.App.JobRunTracer.RestoreJob;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.MsSql;
using Tortevik.SqlBak3.App.Source.MySql;
using Tortevik.SqlBak3.App.Source.PgSql;
using Tortevik.SqlBak3.Common;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Job.Source.Factory;

public class SourceObjectsHandlerFactory : ISourceObjectsHandlerFactory
{
    /// <summary>
    /// The stored provider is the only state the factory holds. The nested engine classes use it to
    /// construct handlers and to look up IMsSqlAppSettings, IMySqlAppSettings, IPgSqlAppSettings,
    /// ISqlBakAppInfo and ISqlBakApp on demand.
    /// </summary>
    public SourceObjectsHandlerFactory(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
    }

    #region ISourceObjectsHandlerFactory Members

    // public
    public ISourceObjectsHandler CreateHandler(IJobSourceSettings sourceSettings, IJobSettings jobSettings)
    {
        // Backup, restore and maintenance settings for one engine all wrap into that engine's
        // handler-settings type and produce the same handler type. The MySQL and PostgreSQL arms
        // also take jobSettings, because their handler is built with a folder derived from
        // jobSettings.WorkingFolder; the SQL Server arm ignores it. A null sourceSettings matches
        // no type pattern and reaches the default arm, where sourceSettings.GetType() throws
        // NullReferenceException rather than DevException.
        return sourceSettings switch
        {
            BackupJobMsSqlSettings backupJobMsSqlSettings => MsSql.CreateHandler(this,
                new MsSqlObjectsHandlerSettings(backupJobMsSqlSettings)),
            BackupJobMySqlSettings backupJobMySqlSettings => MySql.CreateHandler(this,
                new MySqlObjectsHandlerSettings(backupJobMySqlSettings),
                jobSettings),
            BackupJobPgSqlSettings backupJobPgSqlSettings => PgSql.CreateHandler(this,
                new PgSqlObjectsHandlerSettings(backupJobPgSqlSettings),
                jobSettings),
            RestoreJobMsSqlSettings restoreJobMsSqlSettings => MsSql.CreateHandler(this,
                new MsSqlObjectsHandlerSettings(restoreJobMsSqlSettings)),
            RestoreJobMySqlSettings restoreJobMySqlSettings => MySql.CreateHandler(this,
                new MySqlObjectsHandlerSettings(restoreJobMySqlSettings),
                jobSettings),
            RestoreJobPgSqlSettings restoreJobPgSqlSettings => PgSql.CreateHandler(this,
                new PgSqlObjectsHandlerSettings(restoreJobPgSqlSettings),
                jobSettings),
            MaintenanceJobMsSqlSettings maintenanceJobMsSqlSettings => MsSql.CreateHandler(this,
                new MsSqlObjectsHandlerSettings(maintenanceJobMsSqlSettings)),
            MaintenanceJobMySqlSettings maintenanceJobMySqlSettings => MySql.CreateHandler(this,
                new MySqlObjectsHandlerSettings(maintenanceJobMySqlSettings),
                jobSettings),
            MaintenanceJobPgSqlSettings maintenanceJobPgSqlSettings => PgSql.CreateHandler(this,
                new PgSqlObjectsHandlerSettings(maintenanceJobPgSqlSettings),
                jobSettings),
            _ => throw new DevException($"Can't create a source objects handler for an instance of {sourceSettings.GetType()}."),
        };
    }

    /// <summary>
    /// backupKindOverride, when not null, replaces the run's BackupKind inside each engine's
    /// builder, so a caller can force, for example, a Full backup regardless of the run parameters.
    /// </summary>
    public SourceObjectBackupParams CreateObjectBackupParams(SourceObject sourceObject,
                                                             IObjectBackupSettings objectBackupSettings,
                                                             IBackupJobSourceSettings sourceSettings,
                                                             IBackupJobSettings jobSettings,
                                                             IBackupJobRunParams jobRunParams,
                                                             BackupKindEnum? backupKindOverride = null)
    {
        // Only the three backup settings types are accepted here. Restore or maintenance settings
        // passed as IBackupJobSourceSettings fall to the default arm, whose message reads "Can't
        // create an objects backup parameters for an instance of ...".
        return sourceSettings switch
        {
            BackupJobMsSqlSettings backupJobMsSqlSettings => MsSql.CreateObjectBackupParams(this,
                sourceObject,
                backupJobMsSqlSettings,
                jobSettings,
                jobRunParams,
                backupKindOverride),
            BackupJobMySqlSettings backupJobMySqlSettings => MySql.CreateObjectBackupParams(this,
                sourceObject,
                backupJobMySqlSettings,
                jobSettings,
                jobRunParams,
                backupKindOverride),
            BackupJobPgSqlSettings backupJobPgSqlSettings => PgSql.CreateObjectBackupParams(this,
                sourceObject,
                backupJobPgSqlSettings,
                jobSettings,
                jobRunParams,
                backupKindOverride),
            _ => throw new DevException(GetErrorMessageForSourceObjectParameters("backup", sourceSettings)),
        };
    }

    public string GetRestoreFolder(IRestoreJobSourceSettings sourceSettings)
    {
        // Each engine arm passes only the settings' RestoreFolder on, and the engine class
        // resolves it against its fallback chain.
        return sourceSettings switch
        {
            RestoreJobMsSqlSettings restoreJobMsSqlSettings => MsSql.GetRestoreFolder(this, restoreJobMsSqlSettings.RestoreFolder),
            RestoreJobMySqlSettings restoreJobMySqlSettings => MySql.GetRestoreFolder(this, restoreJobMySqlSettings.RestoreFolder),
            RestoreJobPgSqlSettings restorehJobPgSqlSettings => PgSql.GetRestoreFolder(this, restorehJobPgSqlSettings.RestoreFolder),
            _ => throw new DevException(GetErrorMessageForSourceObjectParameters("restore", sourceSettings)),
        };
    }

    public SourceObjectRestoreParams CreateObjectRestoreParams(IObjectRestoreSettings objectRestoreSettings,
                                                               IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups,
                                                               IRestoreJobSourceSettings sourceSettings,
                                                               IRestoreJobSettings jobSettings,
                                                               IRestoreJobRunParams jobRunParams)
    {

        // The switch matches on the object restore settings, and a when guard requires the source
        // settings to be of the same engine. A MySqlDatabaseRestoreSettings paired with
        // RestoreJobMsSqlSettings therefore reaches the default arm, and the error message names
        // the source settings type, not the object settings type.
        return objectRestoreSettings switch
        {
            MsSqlDatabaseRestoreSettings msSqlDatabaseRestoreSettings when sourceSettings is RestoreJobMsSqlSettings restoreJobMsSqlSettings => MsSql.CreateObjectRestoreParams(this, msSqlDatabaseRestoreSettings, backups, restoreJobMsSqlSettings, jobRunParams),
            MySqlDatabaseRestoreSettings mySqlDatabaseRestoreSettings when sourceSettings is RestoreJobMySqlSettings restoreJobMySqlSettings => MySql.CreateObjectRestoreParams(this, mySqlDatabaseRestoreSettings, backups, restoreJobMySqlSettings, jobRunParams),
            PgSqlDatabaseRestoreSettings pgSqlDatabaseRestoreSettings when sourceSettings is RestoreJobPgSqlSettings restoreJobPgSqlSettings => PgSql.CreateObjectRestoreParams(this, pgSqlDatabaseRestoreSettings, backups, restoreJobPgSqlSettings, jobRunParams),
            _ => throw new DevException(GetErrorMessageForSourceObjectParameters("restore", sourceSettings)),
        };
    }

    #endregion

    #region Private methods

    // private
    private static string GetErrorMessageForSourceObjectParameters(string parametersName, IJobSourceSettings sourceSettings)
    {
        // For example, parametersName "restore" with a RestoreJobMySqlSettings instance gives
        // "Can't create an objects restore parameters for an instance of" followed by that type's
        // full name.
        return $"Can't create an objects {parametersName} parameters for an instance of {sourceSettings.GetType()}.";
    }

    #endregion

    #region Private properties

    // private
    private IServiceProvider ServiceProvider { get; }

    #endregion

    #region MsSql

    /// <summary>
    /// Holds the SQL Server code path. It is the only engine whose handler takes no folder argument
    /// and whose backup kind also depends on a copy-only flag.
    /// </summary>
    private static class MsSql
    {
        internal static ISourceObjectsHandler CreateHandler(SourceObjectsHandlerFactory factory,
                                                            MsSqlObjectsHandlerSettings handlerSettings)
        {
            // ActivatorUtilities fills the constructor parameters it can from the provider and
            // takes handlerSettings as an explicit argument, so MsSqlObjectsHandler itself does
            // not have to be registered in the container.
            return ActivatorUtilities.CreateInstance<MsSqlObjectsHandler>(factory.ServiceProvider, handlerSettings);
        }

        internal static MsSqlDatabaseBackupParams CreateObjectBackupParams(SourceObjectsHandlerFactory factory,
                                                                           SourceObject sourceObject,
                                                                           BackupJobMsSqlSettings sourceSettings,
                                                                           IBackupJobSettings jobSettings,
                                                                           IBackupJobRunParams jobRunParams,
                                                                           BackupKindEnum? backupKindOverride)
        {
            // The run parameter wins when it is set. A null CopyOnly on the run falls back to the
            // job's source setting.
            var copyOnly = jobRunParams.CopyOnly ?? sourceSettings.CopyOnly;
            // Precedence is the explicit override first, then the run's BackupKind.
            var backupKind = backupKindOverride ?? jobRunParams.BackupKind;

            // Worked case: Incremental with copyOnly true gives MSSQL_TransactionLog_CopyOnly, and
            // with copyOnly false gives MSSQL_TransactionLog. Differential always gives
            // MSSQL_Differential, because copy-only does not apply to it. Any other kind throws
            // DevException naming SourceTypeEnum.MsSql.
            var backupType = backupKind switch
            {
                BackupKindEnum.Full => copyOnly
                    ? BackupTypeEnum.MSSQL_Full_CopyOnly
                    : BackupTypeEnum.MSSQL_Full,
                BackupKindEnum.Differential => BackupTypeEnum.MSSQL_Differential,
                BackupKindEnum.Incremental => copyOnly
                    ? BackupTypeEnum.MSSQL_TransactionLog_CopyOnly
                    : BackupTypeEnum.MSSQL_TransactionLog,
                _ => throw new DevException($"Unsupported backup kind {backupKind} for {SourceTypeEnum.MsSql}."),
            };

            // BackupFolder goes through the same fallback chain as the other engines. The
            // compression, thread count, checksum and verify options are copied unchanged from the
            // job's SQL Server source settings.
            var backupParams = new MsSqlDatabaseBackupParams(sourceObject, backupType)
            {
                BackupFolder = GetBackupFolder(factory, sourceSettings.BackupFolder),
                ServerSideCompression = sourceSettings.ServerSideCompression,
                BackupThreadsCount = sourceSettings.BackupThreadsCount,
                EnableChecksum = sourceSettings.EnableChecksum,
                VerifyAfterBackup = sourceSettings.VerifyAfterBackup,
            };

            // GetRequiredService throws InvalidOperationException if ISqlBakAppInfo is not
            // registered. If ProducerName is "A" and ProductName is "B", the backup name becomes
            // "A B Backup".
            var sqlBakAppInfo = factory.ServiceProvider.GetRequiredService<ISqlBakAppInfo>();
            backupParams.BackupName = $"{sqlBakAppInfo.ProducerName} {sqlBakAppInfo.ProductName} Backup";

            return backupParams;
        }

        internal static MsSqlDatabaseRestoreParams CreateObjectRestoreParams(SourceObjectsHandlerFactory factory,
                                                                             MsSqlDatabaseRestoreSettings objectRestoreSettings,
                                                                             IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups,
                                                                             RestoreJobMsSqlSettings sourceSettings,
                                                                             IRestoreJobRunParams jobRunParams)
        {
            // When DatabaseFileSettings is null, the null-conditional operator makes the whole
            // expression null, and null is what the restore parameters receive. Select is
            // deferred, so each MsSqlDatabaseFile is built only when the sequence is enumerated.
            IEnumerable<MsSqlDatabaseFile>? msSqlDatabaseFiles = objectRestoreSettings.DatabaseFileSettings?
                .Select(setting => new MsSqlDatabaseFile(setting.LogicalName, setting.PhysicalName));

            // A run that leaves VerifyOnly unset performs a real restore, because null becomes
            // false. CloseConnections comes from the job's source settings, not from the
            // per-object settings.
            return new MsSqlDatabaseRestoreParams(objectRestoreSettings.TargetName, backups, msSqlDatabaseFiles)
            {
                VerifyOnly = jobRunParams.VerifyOnly ?? false,
                CloseConnections = sourceSettings.CloseConnections,
            };
        }

        // private
        private static string GetBackupFolder(SourceObjectsHandlerFactory factory, string backupFolder)
        {
            // The candidates, in order, are the job's folder, the BackupFolder from
            // IMsSqlAppSettings, then the default temp folder for SQL Server. GetService returns
            // null when the app settings are not registered, and ?. then passes null as the second
            // candidate. The last candidate is a lambda, so ISqlBakApp is resolved only if
            // NotNullOrWhiteSpace invokes it.
            return backupFolder
                .NotNullOrWhiteSpace(factory.ServiceProvider.GetService<IMsSqlAppSettings>()?.BackupFolder)
                .NotNullOrWhiteSpace(() => factory.ServiceProvider.GetRequiredService<ISqlBakApp>().GetDefaultTempSourceFolder(SourceTypeEnum.MsSql));
        }

        // internal
        internal static string GetRestoreFolder(SourceObjectsHandlerFactory factory, string restoreFolder)
        {
            // The restore folder falls back to the app-settings BackupFolder, because no
            // restore-specific app setting is read, and then to the same default temp folder used
            // for backups.
            return restoreFolder
                .NotNullOrWhiteSpace(factory.ServiceProvider.GetService<IMsSqlAppSettings>()?.BackupFolder)
                .NotNullOrWhiteSpace(() => factory.ServiceProvider.GetRequiredService<ISqlBakApp>().GetDefaultTempSourceFolder(SourceTypeEnum.MsSql));
        }
    }

    #endregion

    #region MySql

    /// <summary>
    /// Holds the MySQL code path. Its handler receives a resolved folder, and full and incremental
    /// backups map to a dump and a binary log.
    /// </summary>
    private static class MySql
    {
        internal static ISourceObjectsHandler CreateHandler(SourceObjectsHandlerFactory factory,
                                                            MySqlObjectsHandlerSettings handlerSettings,
                                                            IJobSettings jobSettings)
        {
            // The extra constructor argument is jobSettings.WorkingFolder passed through this
            // engine's backup-folder chain. A blank working folder therefore gives the handler the
            // MySQL app-settings folder, or else the default temp folder.
            return ActivatorUtilities.CreateInstance<MySqlObjectsHandler>(factory.ServiceProvider,
                handlerSettings,
                GetBackupFolder(factory, jobSettings.WorkingFolder));
        }

        internal static MySqlDatabaseBackupParams CreateObjectBackupParams(SourceObjectsHandlerFactory factory,
                                                                           SourceObject sourceObject,
                                                                           BackupJobMySqlSettings sourceSettings,
                                                                           IBackupJobSettings jobSettings,
                                                                           IBackupJobRunParams jobRunParams,
                                                                           BackupKindEnum? backupKindOverride)
        {
            var backupKind = backupKindOverride ?? jobRunParams.BackupKind;
            // Full maps to MySql_Dump and Incremental to MySQL_BinaryLog. Differential, or any
            // other kind, throws DevException naming SourceTypeEnum.MySql, even when it arrives
            // through backupKindOverride.
            var backupType = backupKind switch
            {
                BackupKindEnum.Full => BackupTypeEnum.MySql_Dump,
                BackupKindEnum.Incremental => BackupTypeEnum.MySQL_BinaryLog,
                _ => throw new DevException($"Unsupported backup kind {backupKind} for {SourceTypeEnum.MySql}."),
            };

            // Every dump option is copied directly from the job's MySQL source settings. The
            // copy-only flag that SQL Server uses plays no part here.
            return new MySqlDatabaseBackupParams(sourceObject, backupType)
            {
                BackupFolder = GetBackupFolder(factory, sourceSettings.BackupFolder),
                IncludeColumnStatistics = sourceSettings.IncludeColumnStatistics,
                IncludeEvents = sourceSettings.IncludeEvents,
                WriteHexAsBlob = sourceSettings.WriteHexAsBlob,
                LockTabes = sourceSettings.LockTables,
                UseSingleTransaction = sourceSettings.UseSingleTransaction,
                DefaultCharacterSet = sourceSettings.DefaultCharacterSet,
            };
        }

        internal static MySqlDatabaseRestoreParams CreateObjectRestoreParams(SourceObjectsHandlerFactory factory,
                                                                             MySqlDatabaseRestoreSettings objectRestoreSettings,
                                                                             IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups,
                                                                             RestoreJobMySqlSettings sourceSettings,
                                                                             IRestoreJobRunParams jobRunParams)
        {
            // MySQL restore parameters carry both the source and target database names. There is
            // no database file mapping and no connection-closing option here, unlike the SQL
            // Server path.
            return new MySqlDatabaseRestoreParams(objectRestoreSettings.SourceName, objectRestoreSettings.TargetName, backups)
            {
                VerifyOnly = jobRunParams.VerifyOnly ?? false,
            };
        }

        // private
        private static string GetBackupFolder(SourceObjectsHandlerFactory factory, string backupFolder)
        {
            // This is the same candidate chain as SQL Server, but it reads IMySqlAppSettings and
            // asks for the MySQL default temp folder.
            return backupFolder
                .NotNullOrWhiteSpace(factory.ServiceProvider.GetService<IMySqlAppSettings>()?.BackupFolder)
                .NotNullOrWhiteSpace(() => factory.ServiceProvider.GetRequiredService<ISqlBakApp>().GetDefaultTempSourceFolder(SourceTypeEnum.MySql));
        }

        // internal
        internal static string GetRestoreFolder(SourceObjectsHandlerFactory factory, string restoreFolder)
        {
            // The restore folder falls back to the MySQL app-settings BackupFolder, then to the
            // MySQL default temp folder.
            return restoreFolder
                .NotNullOrWhiteSpace(factory.ServiceProvider.GetService<IMySqlAppSettings>()?.BackupFolder)
                .NotNullOrWhiteSpace(() => factory.ServiceProvider.GetRequiredService<ISqlBakApp>().GetDefaultTempSourceFolder(SourceTypeEnum.MySql));
        }
    }

    #endregion

    #region PgSql

    /// <summary>
    /// Holds the PostgreSQL code path. Like MySQL, its handler receives a resolved folder, but only
    /// full backups are supported.
    /// </summary>
    private static class PgSql
    {
        internal static ISourceObjectsHandler CreateHandler(SourceObjectsHandlerFactory factory,
                                                            PgSqlObjectsHandlerSettings handlerSettings,
                                                            IJobSettings jobSettings)
        {
            // As with MySQL, the handler's folder argument is the job's WorkingFolder resolved
            // through the PostgreSQL backup-folder chain.
            return ActivatorUtilities.CreateInstance<PgSqlObjectsHandler>(factory.ServiceProvider,
                handlerSettings,
                GetBackupFolder(factory, jobSettings.WorkingFolder));
        }

        internal static PgSqlDatabaseBackupParams CreateObjectBackupParams(SourceObjectsHandlerFactory factory,
                                                                           SourceObject sourceObject,
                                                                           BackupJobPgSqlSettings sourceSettings,
                                                                           IBackupJobSettings jobSettings,
                                                                           IBackupJobRunParams jobRunParams,
                                                                           BackupKindEnum? backupKindOverride)
        {
            var backupKind = backupKindOverride ?? jobRunParams.BackupKind;
            // Only Full, mapped to PgSQL_Dump, is accepted. Incremental or Differential, whether
            // from the run or from the override, throws DevException naming SourceTypeEnum.PgSql.
            var backupType = backupKind switch
            {
                BackupKindEnum.Full => BackupTypeEnum.PgSQL_Dump,
                _ => throw new DevException($"Unsupported backup kind {backupKind} for {SourceTypeEnum.PgSql}."),
            };

            // Only the backup folder is set. The job's PostgreSQL source settings supply nothing
            // else to the parameters.
            return new PgSqlDatabaseBackupParams(sourceObject, backupType)
            {
                BackupFolder = GetBackupFolder(factory, sourceSettings.BackupFolder),
            };
        }

        internal static PgSqlDatabaseRestoreParams CreateObjectRestoreParams(SourceObjectsHandlerFactory factory,
                                                                             PgSqlDatabaseRestoreSettings objectRestoreSettings,
                                                                             IEnumerable<SourceObjectBackup<IDownloadTraceInfo>> backups,
                                                                             RestoreJobPgSqlSettings sourceSettings,
                                                                             IRestoreJobRunParams jobRunParams)
        {
            // As with MySQL, the restore carries the source and target names plus the downloaded
            // backups. VerifyOnly defaults to false when the run leaves it unset.
            return new PgSqlDatabaseRestoreParams(objectRestoreSettings.SourceName, objectRestoreSettings.TargetName, backups)
            {
                VerifyOnly = jobRunParams.VerifyOnly ?? false,
            };
        }

        // private
        private static string GetBackupFolder(SourceObjectsHandlerFactory factory, string backupFolder)
        {
            // The candidates are the job's folder, then the BackupFolder from IPgSqlAppSettings,
            // which is null when that service is not registered, then the PostgreSQL default temp
            // folder, resolved lazily.
            return backupFolder
                .NotNullOrWhiteSpace(factory.ServiceProvider.GetService<IPgSqlAppSettings>()?.BackupFolder)
                .NotNullOrWhiteSpace(() => factory.ServiceProvider.GetRequiredService<ISqlBakApp>().GetDefaultTempSourceFolder(SourceTypeEnum.PgSql));
        }

        // internal
        internal static string GetRestoreFolder(SourceObjectsHandlerFactory factory, string restoreFolder)
        {
            // This mirrors the backup chain: the restore folder falls back to the PostgreSQL
            // app-settings BackupFolder and then to the PostgreSQL default temp folder.
            return restoreFolder
                .NotNullOrWhiteSpace(factory.ServiceProvider.GetService<IPgSqlAppSettings>()?.BackupFolder)
                .NotNullOrWhiteSpace(() => factory.ServiceProvider.GetRequiredService<ISqlBakApp>().GetDefaultTempSourceFolder(SourceTypeEnum.PgSql));
        }
    }

    #endregion
}
