/*
 * Implements the SQL Server source. Each operation opens its own connection from a connection
 * string that is built once and cached. A backup settles the backup type first, since a
 * differential or log backup may become a full one when the job's chain would not continue. It
 * then takes the base name from the job, has the server write one or more striped files and can
 * verify them. A restore applies the backups oldest first, each WITH NORECOVERY, moves a full
 * backup's files to paths no other database uses, and recovers the database once at the end. The
 * server's default folders are read once per handler and cached.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Common;
using Tortevik.SqlBak3.App.JobRunLogger;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.Common.Exceptions;
using Tortevik.SqlBak3.App.Source.MsSql.Ext;
using Tortevik.SqlBak3.App.Source.MsSql.TemporaryObjects;
using Tortevik.SqlBak3.Common.AppEnv;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.MsSql;
using Tortevik.TemporaryObjects;
using Tortevik.Utils;
using Tortevik.Utils.Security;

namespace Tortevik.SqlBak3.App.Source.MsSql;

/// <summary>
/// The SQL Server source: T-SQL through Microsoft.Data.SqlClient. The server itself writes the backups into the backup
/// folder (<c>BACKUP … TO DISK</c>) and reads the downloaded ones from the restore folder, so both are paths on the server.
/// </summary>
public sealed class MsSqlObjectsHandler : AbstractSourceObjectsHandler
{
	/// <summary>BACKUP and RESTORE run as long as they take.</summary>
	private const int NoTimeout = 0;

	/// <summary>The <c>type</c> of a log file in <c>sys.master_files</c>.</summary>
	private const byte LogFileType = 1;

	private readonly IMsSqlSettings _settings;
	/// <summary>
	/// Built on first use through ConnectionString and kept for the handler's lifetime; later
	/// changes to the settings object are not picked up.
	/// </summary>
	private string? _connectionString;
	/// <summary>
	/// The server's default folders, filled by the first GetPathsAsync call and reused by every
	/// later call on this handler.
	/// </summary>
	private MsSqlPaths? _paths;

	/// <summary>
	/// The protector and the logger are optional services: GetService returns null when one is not
	/// registered, and the base class accepts null.
	/// </summary>
	public MsSqlObjectsHandler(IServiceProvider serviceProvider, IMsSqlSettings settings)
		: base(serviceProvider.GetService<IStringProtector>(), serviceProvider.GetService<ILogger<MsSqlObjectsHandler>>())
	{
		_settings = settings;
	}

	/// <summary>
	/// Lazy, so a SourceConnectionException from building the string surfaces on first use, not in
	/// the constructor.
	/// </summary>
	internal string ConnectionString => _connectionString ??= BuildConnectionString(_settings);

	/// <summary>
	/// Unlike the base class, the files are registered together with the connection string and the
	/// protector, not as plain local files.
	/// </summary>
	public override void RegisterBackupFiles(ITemporaryObjectsHandler temporaryObjectsHandler, IEnumerable<string> paths)
		=> temporaryObjectsHandler.RegisterMsSqlBackupFiles(paths, ConnectionString, StringProtector);

	public override void UnregisterBackupFiles(ITemporaryObjectsHandler temporaryObjectsHandler, IEnumerable<string> paths)
		=> temporaryObjectsHandler.UnregisterMsSqlBackupFiles(paths, ConnectionString, StringProtector);

	/// <summary>
	/// Every connection starts in master, so it never holds the target database open during a
	/// restore.
	/// </summary>
	private static string BuildConnectionString(IMsSqlSettings settings)
	{
		// A domain account with integrated security would mean running as that account.
		if (settings.IsIntegratedSecurity && System.Text.RegularExpressions.Generated.UserDomainRegex.Instance.IsMatch(settings.UserName ?? ""))
		{
			throw new SourceConnectionException(MsSqlStrings.ERROR_IntegratedSecurityNotSupported);
		}

		try
		{
			// Any encryption setting other than Optional or Strict, an unknown value included,
			// maps to Mandatory.
			var builder = new SqlConnectionStringBuilder
			{
				DataSource = settings.DataSource,
				InitialCatalog = "master",
				IntegratedSecurity = settings.IsIntegratedSecurity,
				TrustServerCertificate = settings.TrustServerCertificate,
				ConnectTimeout = settings.ConnectTimeout,
				CommandTimeout = settings.CommandTimeout,
				Encrypt = settings.ConnectionEncrypt switch
				{
					MsSqlConnectionEncryptEnum.Optional => SqlConnectionEncryptOption.Optional,
					MsSqlConnectionEncryptEnum.Strict => SqlConnectionEncryptOption.Strict,
					_ => SqlConnectionEncryptOption.Mandatory,
				},
			};
			// With integrated security no credentials are set; otherwise a null user name or
			// password is set as an empty string.
			if (!settings.IsIntegratedSecurity)
			{
				builder.UserID = settings.UserName ?? "";
				builder.Password = settings.UserPassword ?? "";
			}

			return builder.ConnectionString;
		}
		catch (Exception exception)
		{
			// Any builder failure becomes a SourceConnectionException, the same type a failed open
			// raises, so callers handle one kind of connection error.
			throw new SourceConnectionException(MsSqlStrings.ERROR_FailedToBuidConnectionString, exception);
		}
	}

	/// <summary>
	/// Returns an open connection that the caller owns and must dispose; if opening fails, the
	/// connection is disposed here before the exception goes on.
	/// </summary>
	private SqlConnection OpenConnection()
	{
		var connection = new SqlConnection(ConnectionString);
		try
		{
			MsSqlHelper.OpenConnection(connection, Logger);
		}
		catch
		{
			connection.Dispose();
			throw;
		}

		return connection;
	}

	/// <summary>
	/// Ordinary queries use the settings' command timeout; BACKUP, RESTORE and ALTER DATABASE
	/// scripts use NoTimeout instead.
	/// </summary>
	private SourceScript Query(string text, params SourceScriptParameter[] parameters) => new(text, _settings.CommandTimeout, parameters);

	/// <summary>
	/// Only a SqlException is wrapped, as a SourceUnexpectedException with the server's message;
	/// any other exception passes through unchanged. SetUserAccessAsync relies on this wrapping
	/// when it catches SourceException.
	/// </summary>
	private static async Task ExecuteAsync(SqlConnection connection, SourceScript script, CancellationToken cancellationToken)
	{
		await using var command = script.ToSqlCommand(connection);
		try
		{
			await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
		}
		catch (SqlException exception)
		{
			throw new SourceUnexpectedException(exception.Message, exception);
		}
	}

	/// <summary>
	/// Maps every row into a list. Unlike ExecuteAsync it wraps no exceptions, so each caller wraps
	/// them itself, as GetPathsAsync and GetDatabasesAsync do.
	/// </summary>
	private static async Task<List<T>> SelectAsync<T>(SqlConnection connection, SourceScript script, Func<SqlDataReader, T> read, CancellationToken cancellationToken)
	{
		await using var command = script.ToSqlCommand(connection);
		await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
		var result = new List<T>();
		while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
		{
			result.Add(read(reader));
		}

		return result;
	}

	/// <summary>
	/// Called for the requested type before evaluation and for every backup during a restore.
	/// </summary>
	private static void EnsureBackupTypeIsValid(BackupTypeEnum backupType)
	{
		if (backupType.GetSourceType() != SourceTypeEnum.MsSql)
		{
			throw new DevException($"Backup type {backupType} not valid for source {SourceTypeEnum.MsSql}.");
		}
	}

	#region Backup

	/// <summary>
	/// Order matters here. The backup type is settled before logging and before the job is
	/// notified, because the job receives that type and the file extension depends on it. The files
	/// are registered with the temporary-objects handler before BACKUP runs, so they stay
	/// registered even if the backup fails or is cancelled.
	/// </summary>
	protected override async Task<SourceObjectBackup> DoBackupObjectAsync(SourceObjectBackupParams backupParams, ObjectBackupContext context, CancellationToken cancellationToken)
	{
		// Only MsSqlDatabaseBackupParams carry the threads, compression, checksum and verify
		// settings; any other params type throws DevException.
		var msSqlBackupParams = backupParams as MsSqlDatabaseBackupParams ?? throw new DevException($"Expected \"{typeof(MsSqlDatabaseBackupParams)}\".");
		var backupFolder = await ResolvePathAsync(context.PathResolver, backupParams.BackupFolder, cancellationToken).ConfigureAwait(false);

		using var connection = OpenConnection();
		// A source object that already is an MsSqlDatabase is used as it is; otherwise it is
		// looked up by name, and a missing database throws SourceObjectNotFoundException.
		var database = backupParams.SourceObject as MsSqlDatabase ?? await GetDatabaseAsync(connection, backupParams.SourceObject.Name, cancellationToken).ConfigureAwait(false);
		// The newest restore into this database by restore_history_id, or null if it was never
		// restored. Its id goes into the backup description and is compared on the next chained
		// backup to detect a restore since then.
		var lastRestore = (await SelectAsync(connection, Query(
			"SELECT TOP (1) restore_history_id, restore_date FROM msdb.dbo.restorehistory WHERE destination_database_name = @database ORDER BY restore_history_id DESC;",
			new SourceScriptParameter("@database", database.Name)),
			reader => new MsSqlDatabaseRestoreInfo { RestoreId = reader.GetInt32(0), RestoreAt = reader.GetDateTime(1) }, cancellationToken).ConfigureAwait(false)).FirstOrDefault();
		var backupType = await EvaluateBackupTypeAsync(connection, database, msSqlBackupParams, lastRestore, context, cancellationToken).ConfigureAwait(false);

		var jobRunLogger = context.JobRunLogger;
		// The log record is written now with the processing phase and rewritten with the completed
		// phase after the backup; without a job run logger both steps are skipped.
		var logRecord = jobRunLogger == null ? null : await jobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "ObjectBackupI4",
			("obj-name", database.Name),
			("bak-type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(backupType)),
			("obj-kind", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(SourceObjectKindEnum.Database)),
			("bak-phase", "R_BackupPhaseProcessingDots"),
			cancellationToken).ConfigureAwait(false);

		// Local time with its offset; the same value goes to the job and onto the returned backup.
		var backupAt = DateTimeOffset.Now;
		var baseName = await context.NotifyBackupStartedAsync(new BackupStartedNotificationArgs(context.SourceId, database.Name, backupType, backupAt, null), cancellationToken).ConfigureAwait(false);
		// With 3 threads and the base name db_x this gives db_x_1, db_x_2 and db_x_3, each with
		// the type's extension, in the resolved backup folder.
		var backupFiles = GetBackupFilePaths(backupFolder, baseName, backupType, msSqlBackupParams.BackupThreadsCount);
		// Only a rooted path is created from this process; a relative one is passed to the server
		// untouched.
		if (Path.IsPathRooted(backupFolder))
		{
			Directory.CreateDirectory(backupFolder);
		}
		context.TemporaryObjectsHandler?.RegisterMsSqlBackupFiles(backupFiles, ConnectionString, StringProtector);

		// GetFullBackupReason parses this description back from msdb on the next differential or
		// log backup.
		var description = new MsSqlDatabaseBackupDescription { JobId = context.JobId, RunId = context.JobRunId, LastRestoreId = lastRestore?.RestoreId, LastRestoreAt = lastRestore?.RestoreAt };
		Logger?.LogInformation("Backup of the \"{databaseName}\" SQL Server database ({backupType}) into \"{backupFile}\".", database.Name, backupType, backupFiles[0]);
		// The name parameter is BackupName; the next differential or log backup continues this
		// chain only if its BackupName is equal.
		await ExecuteAsync(connection, BuildBackupScript(database.Name, backupType, msSqlBackupParams, backupFiles, description.ToString()), cancellationToken).ConfigureAwait(false);
		// Verification reads back the same files, adding WITH CHECKSUM only when the backup wrote
		// checksums.
		if (msSqlBackupParams.VerifyAfterBackup)
		{
			await ExecuteAsync(connection, BuildVerifyScript(backupFiles, msSqlBackupParams.EnableChecksum), cancellationToken).ConfigureAwait(false);
		}

		if (logRecord != null)
		{
			logRecord.Parameters["bak-phase"] = "R_BackupPhaseCompletedDot";
			await jobRunLogger!.WriteAsync(logRecord, cancellationToken).ConfigureAwait(false);
		}

		// The returned type can differ from the requested one when EvaluateBackupTypeAsync
		// switched to a full backup.
		return new SourceObjectBackup(database, backupType, backupAt, backupFiles);
	}

	/// <summary>
	/// A differential or log backup that would not continue this job's own chain becomes a full one, when the job allows it.
	/// </summary>
	private async Task<BackupTypeEnum> EvaluateBackupTypeAsync(SqlConnection connection, MsSqlDatabase database, MsSqlDatabaseBackupParams backupParams, MsSqlDatabaseRestoreInfo? lastRestore, ObjectBackupContext context, CancellationToken cancellationToken)
	{
		EnsureBackupTypeIsValid(backupParams.BackupType);
		// Full and copy-only types, and jobs that forbid a change, keep the requested type without
		// querying msdb.
		if (backupParams.BackupType is not (BackupTypeEnum.MSSQL_Differential or BackupTypeEnum.MSSQL_TransactionLog) || !context.AllowChangeBackupType)
		{
			return backupParams.BackupType;
		}

		try
		{
			// A differential continues the last full backup; a log continues the last backup of any kind.
			var types = backupParams.BackupType == BackupTypeEnum.MSSQL_Differential ? "'D'" : "'D', 'I', 'L'";
			var lastBackup = (await SelectAsync(connection, Query(
				$"SELECT TOP (1) name, description FROM msdb.dbo.backupset WHERE database_name = @database AND is_copy_only = 0 AND type IN ({types}) ORDER BY backup_finish_date DESC;",
				new SourceScriptParameter("@database", database.Name)),
				reader => new MsSqlDatabaseBackupInfo { BackupName = reader[0] as string, BackupDescription = reader[1] as string }, cancellationToken).ConfigureAwait(false)).FirstOrDefault();

			// For example, if the last log backup was taken by job A and this one runs for job B,
			// the reason is the other-job message and a full backup follows.
			var reason = GetFullBackupReason(lastBackup, lastRestore, context.JobId, backupParams.BackupName);
			if (reason == null)
			{
				return backupParams.BackupType;
			}

			if (context.JobRunLogger != null)
			{
				// The database name is passed under both obj-name and db-name, and a null run id
				// as an empty string.
				await context.JobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, reason, [("id", context.JobRunId ?? ""), ("obj-name", database.Name), ("db-name", database.Name)], cancellationToken: cancellationToken).ConfigureAwait(false);
			}

			return BackupTypeEnum.MSSQL_Full;
		}
		catch (Exception exception) when (!exception.IsCancellationException(cancellationToken))
		{
			// Any failure of the msdb query or of the logging, except cancellation, becomes a
			// SourceUnexpectedException that names the database.
			throw new SourceUnexpectedException(string.Format(MsSqlStrings.ERROR_FailedToEvaluateBackupType1, database.Name), exception);
		}
	}

	/// <returns>The log message that says why a full backup is taken instead, or null when the chain goes on.</returns>
	internal static string? GetFullBackupReason(MsSqlDatabaseBackupInfo? lastBackup, MsSqlDatabaseRestoreInfo? lastRestore, string? jobId, string? backupName)
	{
		// The checks run in order and the first one that applies decides: no backup, then another
		// tool, then another job, then a restore since the last backup.
		if (lastBackup == null)
		{
			return "TakeFullBackupDueEmptyLastBackupI4";
		}

		// A different set name, or a description that does not parse, counts as another tool's
		// backup. The name comparison is ordinal, so a null BackupName matches only a null name.
		if (lastBackup.BackupName != backupName || !MsSqlDatabaseBackupDescription.TryParse(lastBackup.BackupDescription ?? "", out var description))
		{
			return "TakeFullBackupDueOtherAppLastBackupI4";
		}

		// Same description format but another job: continuing would join two jobs' chains.
		if (description.JobId != jobId)
		{
			return "TakeFullBackupDueOtherJobLastBackupI4";
		}

		// Same job, but the restore id recorded at that backup differs from the current last
		// restore (for example 41 then and 42 now, or null then and 42 now). The database was
		// restored since, so a full backup starts a new chain.
		return description.LastRestoreId != lastRestore?.RestoreId ? "TakeFullBackupDueDatabaseRestoredI4" : null;
	}

	/// <summary>
	/// One file, or one stripe per backup thread (the job always compresses several files into one archive).
	/// </summary>
	internal static string[] GetBackupFilePaths(string backupFolder, string baseName, BackupTypeEnum backupType, int threadsCount)
	{
		var extension = backupType.GetPrimaryBackupFileExtension();

		// A thread count of 1, 0 or less gives one file without a numeric suffix.
		return threadsCount <= 1
			? [Path.Combine(backupFolder, baseName + extension)]
			: Enumerable.Range(1, threadsCount).Select(i => Path.Combine(backupFolder, $"{baseName}_{i}{extension}")).ToArray();
	}

	internal static SourceScript BuildBackupScript(string databaseName, BackupTypeEnum backupType, MsSqlDatabaseBackupParams backupParams, IReadOnlyCollection<string> backupFiles, string description)
	{
		// Options come in this order: DIFFERENTIAL, COPY_ONLY, the compression option and
		// CHECKSUM, then NAME and DESCRIPTION, which every script carries.
		var options = new List<string>();
		if (backupType == BackupTypeEnum.MSSQL_Differential)
		{
			options.Add("DIFFERENTIAL");
		}
		if (backupType is BackupTypeEnum.MSSQL_Full_CopyOnly or BackupTypeEnum.MSSQL_TransactionLog_CopyOnly)
		{
			options.Add("COPY_ONLY");
		}
		// ServerDefault adds no option, so the server's own setting applies; Enabled adds
		// COMPRESSION and any other value NO_COMPRESSION.
		if (backupParams.ServerSideCompression != MsSqlServerSideCompressionEnum.ServerDefault)
		{
			options.Add(backupParams.ServerSideCompression == MsSqlServerSideCompressionEnum.Enabled ? "COMPRESSION" : "NO_COMPRESSION");
		}
		if (backupParams.EnableChecksum)
		{
			options.Add("CHECKSUM");
		}
		options.Add("NAME = @name, DESCRIPTION = @description");

		// Incremental kinds back up the log and every other kind the database. The database name
		// is a parameter, not part of the text.
		var what = backupType.GetBackupKind() == BackupKindEnum.Incremental ? "LOG" : "DATABASE";

		// A differential over two files, with checksum off and server-default compression, gives:
		// BACKUP DATABASE @database TO DISK = @disk0, DISK = @disk1 WITH DIFFERENTIAL, NAME =
		// @name, DESCRIPTION = @description;
		return new SourceScript($"BACKUP {what} @database TO {GetDisks(backupFiles)} WITH {string.Join(", ", options)};", NoTimeout,
			[new("@database", databaseName), .. GetDiskParameters(backupFiles), new("@name", backupParams.BackupName), new("@description", description)]);
	}

	internal static SourceScript BuildVerifyScript(IEnumerable<string> backupFiles, bool checksum)
	{
		// The files are materialized once, so GetDisks and GetDiskParameters number the same list.
		var files = backupFiles.ToArray();

		return new SourceScript($"RESTORE VERIFYONLY FROM {GetDisks(files)}{(checksum ? " WITH CHECKSUM" : "")};", NoTimeout, [.. GetDiskParameters(files)]);
	}

	private static string GetDisks(IReadOnlyCollection<string> files) => string.Join(", ", Enumerable.Range(0, files.Count).Select(i => $"DISK = @disk{i}"));

	private static IEnumerable<SourceScriptParameter> GetDiskParameters(IEnumerable<string> files) => files.Select((file, i) => new SourceScriptParameter($"@disk{i}", file));

	#endregion

	#region Restore

	/// <summary>
	/// Each backup step is wrapped in its own log record and restore-point trace. A failed step
	/// stops the remaining ones and skips the final recovery.
	/// </summary>
	protected override async Task DoRestoreObjectAsync(SourceObjectRestoreParams restoreParams, ObjectRestoreContext context, CancellationToken cancellationToken)
	{
		var msSqlRestoreParams = restoreParams as MsSqlDatabaseRestoreParams ?? throw new DevException($"Expected \"{typeof(MsSqlDatabaseRestoreParams)}\".");
		var targetName = restoreParams.TargetObjectName;
		var jobRunLogger = context.JobRunLogger;

		using var connection = OpenConnection();
		// Set once the target is put into single-user mode, which is done at most once per run;
		// the outer catch uses this flag to reopen the database after a failure.
		var singleUser = false;
		try
		{
			// Ordered by BackupAt, oldest first, and every step restores WITH NORECOVERY, so each
			// backup builds on the one before it.
			foreach (var backup in restoreParams.Backups.OrderBy(x => x.BackupAt))
			{
				EnsureBackupTypeIsValid(backup.BackupType);
				var backupFiles = backup.BackupFiles.ToArray();

				var logRecord = jobRunLogger == null ? null : await jobRunLogger.WriteAsync(JobRunLogLevelEnum.Info, "DB_RestoreProgressI4",
					("obj-name", targetName),
					("bak-type", JobRunLoggerUtils.ToEnumDisplayNameParameterValue(backup.BackupType)),
					("bak-time", JobRunLoggerUtils.ToParameterValue(backup.BackupAt)),
					("rst-phase", "R_RestorePhaseRestoringDots"),
					cancellationToken).ConfigureAwait(false);
				// A restore point is traced only when there is a tracer and the backup carries a
				// download trace. Its finish is traced in finally with CancellationToken.None, so
				// a failed or cancelled step is still recorded.
				var restorePointTraceInfo = context.JobRunTracer == null || backup.Tag == null ? null : await context.JobRunTracer.TraceRestorePointStartedAsync(backup.Tag, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
				var isRestored = false;
				try
				{
					// VerifyOnly only checks each backup's files, touches no database and also
					// skips the final recovery.
					if (msSqlRestoreParams.VerifyOnly)
					{
						await ExecuteAsync(connection, BuildVerifyScript(backupFiles, false), cancellationToken).ConfigureAwait(false);
					}
					else if (backup.BackupType.GetBackupKind() == BackupKindEnum.Full)
					{
						// All databases are read so that the moves can reuse the target's own
						// files and avoid paths that other databases use.
						var databases = await GetDatabasesAsync(connection, null, cancellationToken).ConfigureAwait(false);
						var targetExists = databases.Any(p => string.Equals(p.Name, targetName, StringComparison.OrdinalIgnoreCase));
						// RESTORE FILELISTONLY lists the logical and physical files inside the
						// backup. Type L marks log files, which get LogFileType so that their
						// default place is the log folder.
						var backupDbFiles = await SelectAsync(connection, new SourceScript($"RESTORE FILELISTONLY FROM {GetDisks(backupFiles)};", NoTimeout, [.. GetDiskParameters(backupFiles)]),
							reader => new MsSqlDatabaseFile((string)reader["LogicalName"], (string)reader["PhysicalName"]) { FileType = (string)reader["Type"] == "L" ? LogFileType : (byte)0 }, cancellationToken).ConfigureAwait(false);
						var moves = GetDbFileMoves(backupDbFiles, msSqlRestoreParams.DbFiles, databases, targetName, await GetPathsAsync(connection, cancellationToken).ConfigureAwait(false));

						// SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions. It is
						// used only for an existing target, and only once even with several full
						// backups.
						if (msSqlRestoreParams.CloseConnections && targetExists && !singleUser)
						{
							await SetUserAccessAsync(connection, targetName, "SINGLE_USER WITH ROLLBACK IMMEDIATE", MsSqlStrings.ERROR_FailedToSetSingleUserMode1, cancellationToken).ConfigureAwait(false);
							singleUser = true;
						}

						// REPLACE is added only when the target already exists.
						await ExecuteAsync(connection, BuildRestoreScript(targetName, backup.BackupType, backupFiles, moves, targetExists), cancellationToken).ConfigureAwait(false);
					}
					else
					{
						// Differential and log backups restore onto the database that the previous
						// step left in NORECOVERY, with no moves and no REPLACE.
						await ExecuteAsync(connection, BuildRestoreScript(targetName, backup.BackupType, backupFiles, [], false), cancellationToken).ConfigureAwait(false);
					}

					isRestored = true;
				}
				catch (Exception exception) when (!exception.IsCancellationException(cancellationToken))
				{
					// The wrapped error names the target and the first file of the failing backup;
					// cancellation passes through unwrapped.
					throw new SourceUnexpectedException(string.Format(MsSqlStrings.ERROR_FailedToRestoreFromBackup2, targetName, backupFiles.FirstOrDefault()), exception);
				}
				finally
				{
					if (restorePointTraceInfo != null) await context.JobRunTracer!.TraceRestorePointFinishedAsync(restorePointTraceInfo, DateTime.UtcNow, isRestored, CancellationToken.None).ConfigureAwait(false);
				}

				if (logRecord != null)
				{
					logRecord.Parameters["rst-phase"] = "R_RestorePhaseCompletedDot";
					await jobRunLogger!.WriteAsync(logRecord, cancellationToken).ConfigureAwait(false);
				}
			}

			// One recovery after all backups brings the database online; until then it stays
			// restoring.
			if (!msSqlRestoreParams.VerifyOnly)
			{
				await ExecuteAsync(connection, new SourceScript("RESTORE DATABASE @database WITH RECOVERY;", NoTimeout, new SourceScriptParameter("@database", targetName)), cancellationToken).ConfigureAwait(false);
			}
		}
		catch when (singleUser)
		{
			// A restored database takes the access mode its backup had; one that was not restored is opened again.
			try
			{
				// Runs only when single-user mode was set. CancellationToken.None lets it run
				// after a cancel, a failure here is only logged, and the original exception is
				// rethrown.
				await SetUserAccessAsync(connection, targetName, "MULTI_USER", MsSqlStrings.ERROR_FailedToSetMultiUserMode1, CancellationToken.None).ConfigureAwait(false);
			}
			catch (SourceException exception)
			{
				Logger?.LogWarning(exception, "{message}", exception.Message);
			}

			throw;
		}
	}

	/// <summary>
	/// ALTER DATABASE takes no variable for the name, so the server builds the statement with
	/// QUOTENAME. userAccess is inserted into the text as it is and must be one of the fixed
	/// strings used in this class.
	/// </summary>
	private static async Task SetUserAccessAsync(SqlConnection connection, string databaseName, string userAccess, string errorFormat, CancellationToken cancellationToken)
	{
		try
		{
			await ExecuteAsync(connection, new SourceScript($"DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@database) + N' SET {userAccess}'; EXEC (@sql);", NoTimeout,
				new SourceScriptParameter("@database", databaseName)), cancellationToken).ConfigureAwait(false);
		}
		catch (SourceException exception)
		{
			throw new SourceUnexpectedException(string.Format(errorFormat, databaseName), exception);
		}
	}

	/// <summary>
	/// Where each file of the backup goes: to the path the job's <c>files</c> give for its logical name, else onto the target
	/// database's own file of that logical name, else into the server's default data or log folder under a name made from the
	/// target's. A path that another database uses is an error.
	/// </summary>
	internal static MsSqlDatabaseFile[] GetDbFileMoves(IEnumerable<MsSqlDatabaseFile> backupDbFiles, IEnumerable<MsSqlDatabaseFile> restoreDbFiles, IReadOnlyCollection<MsSqlDatabase> databases, string targetName, MsSqlPaths paths)
	{
		static MsSqlDatabaseFile? Find(IEnumerable<MsSqlDatabaseFile> files, string logicalName) => files.FirstOrDefault(p => string.Equals(p.LogicalName, logicalName, StringComparison.OrdinalIgnoreCase));

		// Null when the target does not exist yet, and then no target file is reused.
		var target = databases.FirstOrDefault(p => string.Equals(p.Name, targetName, StringComparison.OrdinalIgnoreCase));
		// Example: a log file with the logical name Sales_log, no entry in the job's files and no
		// target file, target Sales2 and log folder L:\Log, goes to L:\Log\Sales2_Sales_log.ldf if
		// the backup's path ends in .ldf, since the extension is taken from that path. Logical
		// names match ignoring case.
		var moves = backupDbFiles
			.Select(file => new MsSqlDatabaseFile(file.LogicalName, (Find(restoreDbFiles, file.LogicalName) ?? Find(target?.DbFiles ?? [], file.LogicalName))?.PhysicalName
				?? Path.Combine(file.FileType == LogFileType ? paths.DefaultLogDirectory : paths.DefaultDataDirectory, $"{targetName}_{file.LogicalName}{Path.GetExtension(file.PhysicalName)}")))
			.ToArray();

		foreach (var move in moves)
		{
			// The target itself is excluded, so REPLACE may write over its own files; paths
			// compare ignoring case.
			var owner = databases.FirstOrDefault(p => p != target && p.DbFiles.Any(f => string.Equals(f.PhysicalName, move.PhysicalName, StringComparison.OrdinalIgnoreCase)));
			if (owner != null)
			{
				throw new SourceUnexpectedException(string.Format(MsSqlStrings.ERROR_DbFileBusy3, targetName, move.LogicalName, owner.Name));
			}
		}

		return moves;
	}

	internal static SourceScript BuildRestoreScript(string targetName, BackupTypeEnum backupType, IReadOnlyCollection<string> backupFiles, IReadOnlyCollection<MsSqlDatabaseFile> moves, bool replace)
	{
		// One MOVE per file, then REPLACE if requested, and NORECOVERY always last.
		var options = moves.Select((_, i) => $"MOVE @logical{i} TO @physical{i}").Concat(replace ? ["REPLACE"] : []).Append("NORECOVERY");
		var what = backupType.GetBackupKind() == BackupKindEnum.Incremental ? "LOG" : "DATABASE";

		// A full backup from one file with two moves and replace gives: RESTORE DATABASE @database
		// FROM DISK = @disk0 WITH MOVE @logical0 TO @physical0, MOVE @logical1 TO @physical1,
		// REPLACE, NORECOVERY;
		return new SourceScript($"RESTORE {what} @database FROM {GetDisks(backupFiles)} WITH {string.Join(", ", options)};", NoTimeout,
			[new("@database", targetName), .. GetDiskParameters(backupFiles),
			 .. moves.SelectMany((file, i) => new SourceScriptParameter[] { new($"@logical{i}", file.LogicalName), new($"@physical{i}", file.PhysicalName) })]);
	}

	#endregion

	#region Objects, scripts, source info

	/// <summary>
	/// The app's SQL Server path variables (<c>%mssql_backup_folder%</c>, <c>%mssql_data_folder%</c>, <c>%mssql_log_folder%</c>) are the server's default folders.
	/// </summary>
	protected override async Task<string> DoResolvePathAsync(IPathResolver pathResolver, string path, CancellationToken cancellationToken)
	{
		// Without a remaining variable no connection is opened.
		if (!IPathResolver.PathContainsVar(path))
		{
			return path;
		}

		using var connection = OpenConnection();

		return ResolvePath(pathResolver, path, await GetPathsAsync(connection, cancellationToken).ConfigureAwait(false));
	}

	/// <summary>
	/// Names are lowercased before matching; any other variable maps to null and is left to the
	/// path resolver.
	/// </summary>
	internal static string ResolvePath(IPathResolver pathResolver, string path, MsSqlPaths paths) => pathResolver.ResolvePath(path, name => name.ToLowerInvariant() switch
	{
		AppEnvironment.Vars.MSSQL_BackupFolder_VarName => paths.DefaultBackupDirectory,
		AppEnvironment.Vars.MSSQL_DataFolder_VarName => paths.DefaultDataDirectory,
		AppEnvironment.Vars.MSSQL_LogFolder_VarName => paths.DefaultLogDirectory,
		_ => null,
	});

	/// <summary>
	/// The server's default folders; before SQL Server 2019 the backup one is only in the server's registry.
	/// </summary>
	private async Task<MsSqlPaths> GetPathsAsync(SqlConnection connection, CancellationToken cancellationToken)
	{
		// When the normalized folder is null, this throws a SourceUnexpectedException with the
		// folder's own message, wrapping one that names the server property.
		static string Folder(SqlDataReader reader, int i, string property, string error) => PathResolver.NormalizePath(reader[i] as string)
			?? throw new SourceUnexpectedException(error, new SourceUnexpectedException(string.Format(MsSqlStrings.ERROR_FailedToGetServerProperty1, property)));

		try
		{
			// Only the first call queries the server; the registry read through
			// xp_instance_regread is used only when InstanceDefaultBackupPath is null. Single
			// expects exactly one row.
			return _paths ??= (await SelectAsync(connection, Query(
				"""
				DECLARE @backup nvarchar(4000) = CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(4000));
				IF @backup IS NULL EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer', N'BackupDirectory', @backup OUTPUT;
				SELECT @backup, SERVERPROPERTY('InstanceDefaultDataPath'), SERVERPROPERTY('InstanceDefaultLogPath');
				"""),
				reader => new MsSqlPaths
				{
					DefaultBackupDirectory = Folder(reader, 0, "InstanceDefaultBackupPath", MsSqlStrings.ERROR_FailedToGetBackupFolder),
					DefaultDataDirectory = Folder(reader, 1, "InstanceDefaultDataPath", MsSqlStrings.ERROR_FailedToGetDataFolder),
					DefaultLogDirectory = Folder(reader, 2, "InstanceDefaultLogPath", MsSqlStrings.ERROR_FailedToGetLogFolder),
				}, cancellationToken).ConfigureAwait(false)).Single();
		}
		catch (SqlException exception)
		{
			// Only SqlException is wrapped here; the folder errors thrown by Folder pass through
			// as they are.
			throw new SourceUnexpectedException(MsSqlStrings.ERROR_FailedToGetServerFolders, exception);
		}
	}

	protected override async Task<string> DoGetSourceInfoAsync(CancellationToken cancellationToken)
	{
		using var connection = OpenConnection();
		try
		{
			var version = (await SelectAsync(connection, Query("SELECT @@VERSION;"), reader => reader.GetString(0), cancellationToken).ConfigureAwait(false)).Single();

			// @@VERSION spans several lines; only the first, trimmed, is returned.
			return version.Split('\n')[0].Trim();
		}
		catch (Exception exception) when (!exception.IsCancellationException(cancellationToken))
		{
			throw new SourceUnexpectedException(MsSqlStrings.ERROR_FailedToGetVersion, exception);
		}
	}

	/// <summary>
	/// Decided from the name alone, without a connection.
	/// </summary>
	public override Task<SourceObjectTypeEnum> GetObjectTypeAsync(string name, CancellationToken cancellationToken = default) => Task.FromResult(MsSqlHelper.GetObjectTypeByName(name));

	protected override async Task<SourceObject> DoGetObjectAsync(string name, CancellationToken cancellationToken)
	{
		using var connection = OpenConnection();

		return await GetDatabaseAsync(connection, name, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// The list is read and the connection closed before the first yield, so a slow consumer holds
	/// no connection. There is no token to pass, so the query cannot be cancelled.
	/// </summary>
	protected override async IAsyncEnumerable<SourceObject> DoGetObjectsAsync()
	{
		MsSqlDatabase[] databases;
		using (var connection = OpenConnection())
		{
			databases = await GetDatabasesAsync(connection, null, CancellationToken.None).ConfigureAwait(false);
		}

		foreach (var database in databases)
		{
			yield return database;
		}
	}

	private async Task<MsSqlDatabase> GetDatabaseAsync(SqlConnection connection, string name, CancellationToken cancellationToken)
		=> (await GetDatabasesAsync(connection, name, cancellationToken).ConfigureAwait(false)).FirstOrDefault()
			?? throw new SourceObjectNotFoundException(name, SourceObjectKindEnum.Database);

	/// <summary>
	/// The databases (all, or the one of that name) with their files; a snapshot knows the database it was taken of.
	/// </summary>
	private async Task<MsSqlDatabase[]> GetDatabasesAsync(SqlConnection connection, string? name, CancellationToken cancellationToken)
	{
		try
		{
			// The joins give one row per database file, or a single row with null file columns
			// when a database has no file row. The snapshot join fills in the source database's
			// name.
			var rows = await SelectAsync(connection, Query(
				"""
				SELECT d.name, d.create_date, d.state_desc, s.name, f.name, f.physical_name, f.type
				FROM sys.databases d
				LEFT JOIN sys.databases s ON s.database_id = d.source_database_id
				LEFT JOIN sys.master_files f ON f.database_id = d.database_id
				WHERE @name IS NULL OR d.name = @name
				ORDER BY d.name;
				""", new SourceScriptParameter("@name", name)),
				reader => (Name: reader.GetString(0), CreatedAt: reader.GetDateTime(1), State: reader[2] as string, Source: reader[3] as string,
					File: reader[4] is string logicalName ? new MsSqlDatabaseFile(logicalName, reader.GetString(5)) { FileType = reader.GetByte(6) } : null),
				cancellationToken).ConfigureAwait(false);

			// Rows are grouped back per database, and OfType drops the null files from the join.
			// The other columns repeat on every row, so the first row's values are taken; the
			// grouping keeps the name order of the query.
			return rows.GroupBy(p => p.Name)
				.Select(p => new MsSqlDatabase(p.Key, p.Select(q => q.File).OfType<MsSqlDatabaseFile>())
				{
					CreatedAt = p.First().CreatedAt,
					StateDescription = p.First().State,
					SourceDatabaseName = p.First().Source,
				})
				.ToArray();
		}
		catch (Exception exception) when (!exception.IsCancellationException(cancellationToken))
		{
			// Any failure except cancellation, a SqlException included, becomes a
			// SourceUnexpectedException.
			throw new SourceUnexpectedException(MsSqlStrings.ERROR_FailedToGetDatabases, exception);
		}
	}

	protected override async Task<SourceScriptExecuteResultEnum> DoExecuteScriptAsync(SourceScript script, ScriptExecuteContext context, CancellationToken cancellationToken)
	{
		using var connection = OpenConnection();
		var messages = new List<string>();
		// The server's informational messages, such as PRINT output, are collected while the
		// script runs.
		connection.InfoMessage += (_, e) => messages.Add(e.Message);
		try
		{
			await ExecuteAsync(connection, script, cancellationToken).ConfigureAwait(false);
		}
		finally
		{
			// Placed in finally, so the output gathered so far is logged even when the script
			// fails; CancellationToken.None lets the logging finish after a cancel.
			foreach (var message in context.JobRunLogger == null ? [] : messages)
			{
				await context.JobRunLogger!.WriteAsync(JobRunLogLevelEnum.Info, "ScriptOutputI1", ("text", message), CancellationToken.None).ConfigureAwait(false);
			}
		}

		// Reaching this line means success; every failure surfaces as an exception instead.
		return SourceScriptExecuteResultEnum.Success;
	}

	#endregion
}
