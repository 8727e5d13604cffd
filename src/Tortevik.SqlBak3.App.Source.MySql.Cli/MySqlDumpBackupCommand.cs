/*
 * Runs mysqldump for one database and, when the scheduled kinds include Full, derives extra
 * information from that dump. The public ExecuteAsync asks the context's started-notifier for a
 * base file name and registers the single dump path with the temporary objects handler. It then
 * builds a quoted command line from the connection arguments, the parameter flags and, for Full
 * runs, a binary-log option, and runs it through CommandHandler. For Full runs it next reads
 * binary-log details from the dump, hashes a separate schema-only dump with SHA-256, and passes
 * both to the specific-info notifier. The mysqldump version is read once per instance and shared
 * by both dumps.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Tortevik.Common;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Command;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Connection;
using Tortevik.SqlBak3.App.Source.MySql.Cli.Dump;
using Tortevik.SqlBak3.App.Source.MySql.Helpers;
using Tortevik.SqlBak3.App.Utils.Shell;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.TemporaryObjects;
using Tortevik.Utils;
using Tortevik.Utils.Hash;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli;

/// <summary>
/// Provides methods for executing MySqlDump backup command.
/// </summary>
internal class MySqlDumpBackupCommand : AbstractMySqlCommand, IMySqlCommand<SourceObjectBackup>
{
	/// <summary>
	/// Backup type.
	/// </summary>
	public const BackupTypeEnum BackupType = BackupTypeEnum.MySql_Dump;

	/// <summary>
	/// Cached mysqldump version, filled by whichever of the two dump paths runs first and reused
	/// afterwards, so a Full run queries the version only once.
	/// </summary>
	private Version? _dumpAppVersion;

	/// <summary>
	/// Initializes the instance of the "MySqlDumpBackupCommand" class.
	/// </summary>
	/// <param name="connection">The MySQL connection to source database.</param>
	/// <param name="logger">The logger.</param>
	public MySqlDumpBackupCommand(MySqlConnection connection, ILogger logger) : base(connection, logger) { }

	/// <summary>
	/// The MySqlDump backup parameters.
	/// </summary>
	public required DumpBackupParams BackupParams { get; init; }

	/// <summary>
	/// The MySQLDump backup context.
	/// </summary>
	public required DumpBackupContext BackupContext { get; init; }

	/// <inheritdoc />
	public async Task<SourceObjectBackup> ExecuteAsync(CancellationToken cancellationToken = default)
	{
		Logger?.LogInformation(
			"Preparing for \"{host}:{port}\" MySQL dump backup of \"{databaseName}\" database.\r\n" +
			"SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
			Connection.Settings.Host, Connection.Settings.Port, BackupParams.Database.Name,
			BackupContext.SourceId, BackupContext.JobId, BackupContext.JobRunId
		);

		// BackupAt comes from the local clock here and is carried into the result, so the reported
		// time is taken before the notifier runs, not when mysqldump finishes.
		var backupStartedArgs = new BackupStartedNotificationArgs(BackupContext.SourceId, BackupParams.Database.Name,
			MySqlDumpBackupCommand.BackupType, DateTimeOffset.Now, null);

		// The notifier chooses the base name; the primary extension of the MySql_Dump backup type
		// is appended to it.
		var baseFileName = await BackupContext.NotifyBackupStartedAsync(backupStartedArgs, cancellationToken).ConfigureAwait(false);
		var backupFileName = baseFileName + MySqlDumpBackupCommand.BackupType.GetPrimaryBackupFileExtension();

		var backupFolder = BackupParams.BackupFolder;
		// Exactly one dump path is built; the private ExecuteAsync and the analysis step both call
		// Single() on it and would throw if there were more.
		var backupFilePaths = new[] { Path.Combine(backupFolder, backupFileName) };

		// registering all besic file names as taken
		BackupContext.TemporaryObjectsHandler?.RegisterFiles(backupFilePaths);


		var result = new SourceObjectBackup(BackupParams.Database, MySqlDumpBackupCommand.BackupType, backupStartedArgs.BackupAt, backupFilePaths);
		Logger?.LogInformation(
			"\"Starting \"{host}:{port}\" MySQL dump backup of \"{databaseName}\" database at \"{backupAt}\".\"\r\n"
			+ "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
			Connection.Settings.Host, Connection.Settings.Port, result.SourceObject.Name,
			result.BackupAt, BackupContext.SourceId, BackupContext.JobId, BackupContext.JobRunId
		);

		// A mysqldump failure propagates from here, before any specific-info work or notification.
		await ExecuteAsync(result, cancellationToken).ConfigureAwait(false);

		MySqlDumpSpecificInfo? backupSpecificInfo = null;

		//NOTE: Analyze only "standard" (first scheduled) dump backups
		if (BackupContext.ScheduledBackupKinds?.Any(x => x is BackupKindEnum.Full) ?? false)
		{
			//NOTE: Only one dump file is expected in the backup - it is enough to analyze it.
			backupSpecificInfo = await CreateMySqlDumpSpecificInfoAsync(backupFilePaths.Single(), cancellationToken).ConfigureAwait(false);

			// When the dump lacks binary-log details the analysis returns null, and the notifier
			// is still called with args wrapping null.
			var args = new BackupSpecificInfoNotificationArgs(backupSpecificInfo);
			await BackupContext.NotifyBackupSpecificInfoAsync
				(args, cancellationToken).ConfigureAwait(false);
		}

		// backupSpecificInfo is null here for non-Full runs and for dumps without binary-log
		// details.
		Logger?.LogInformation(
			  "MySQL dump backup of \"{databaseName}\" database completed with the specific information: \"{backupSpecificInfo}\".\r\n"
			+ "SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
			result.SourceObject.Name, backupSpecificInfo,
			BackupContext.SourceId, BackupContext.JobId, BackupContext.JobRunId
		);

		return result;
	}

	/// <exception cref="ExternalException"></exception>
	private async Task<MySqlDumpSpecificInfo?> CreateMySqlDumpSpecificInfoAsync(string pathToDumpFile, CancellationToken cancellationToken)
	{
		MySqlDumpSpecificInfo? dumpSpecificInfo;

		// Any failure other than cancellation is logged with the dump path, then rethrown
		// unchanged, so the whole backup call fails.
		try
		{
			// Reading from dump file
			var dumpFileInfo = await DumpFileInfo.LoadAsync(pathToDumpFile, Logger, cancellationToken).ConfigureAwait(false);

			//Without log file name we can't create full file name
			//Without log position is unable to ensure correct differential backup chain
			if (dumpFileInfo.SourceLogFile is null || !dumpFileInfo.SourceLogPosition.HasValue)
			{
				// Both the log file name and the position must be present; otherwise a warning is
				// logged and null is returned instead of throwing.
				Logger?.LogWarning(
					"Binary log file is not specified in the dump file \"{dumpFilePath}\" for the \"{databaseName}\" \"{host}:{port}\" " +
					"MySQL dump backup.\r\n" +
					"SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
					pathToDumpFile, BackupParams.Database.Name, Connection.Settings.Host, Connection.Settings.Port,
					BackupContext.SourceId, BackupContext.JobId, BackupContext.JobRunId
				);
				return null;
			}

			// Only the log file name is passed into the index info; the position is used solely in
			// the presence check above.
			var dumpBinLogIndex = new MySqlBinaryLogIndexInfo(dumpFileInfo.SourceLogFile);

			// The hash comes from a second, schema-only mysqldump run, and each result gets a new
			// random Guid.
			dumpSpecificInfo = new MySqlDumpSpecificInfo(
				await CalculateDatabaseSchemaHashAsync(cancellationToken).ConfigureAwait(false),
				dumpBinLogIndex,
				Guid.NewGuid()
			);
		}
		catch (Exception exception)
		{
			if (!exception.IsCancellationException(cancellationToken))
			{
				Logger?.LogError(exception,
					"Failed to create the specific information for the \"{databaseName}\" \"{host}:{port}\" " +
					"MySQL dump backup.\r\n" +
					"PathToDumpFile: \"{pathToDumpFile}\".\r\n" +
					"SourceId: \"{surceId}\"; JobId: \"{jobId}\"; JobRunId: \"{jobRunId}\".",
					BackupParams.Database.Name, Connection.Settings.Host, Connection.Settings.Port,
					pathToDumpFile, BackupContext.SourceId, BackupContext.JobId, BackupContext.JobRunId
				);
			}

			throw;
		}

		return dumpSpecificInfo;
	}

	/// <exception cref="ExternalException"></exception>
	private async Task ExecuteAsync(SourceObjectBackup backupResult, CancellationToken cancellationToken)
	{
		//NOTE: we got single file name from database creation mthod
		var dumpFilePath = backupResult.BackupFiles.Single();

		// Ensuring backup folder
		var dumpFileFolder = Path.GetDirectoryName(dumpFilePath);
		// An empty directory name occurs for a bare file name, in which case no directory is
		// created.
		if (!string.IsNullOrEmpty(dumpFileFolder) && !Directory.Exists(dumpFileFolder))
		{
			Directory.CreateDirectory(dumpFileFolder);
		}

		_dumpAppVersion ??= await ReadAppVersionAsync(MySqlProgramEnum.MySqlDump, cancellationToken).ConfigureAwait(false);

		var cliCommand = await GetCliCommandAsync(dumpFilePath, _dumpAppVersion, cancellationToken).ConfigureAwait(false);

		// The whole command line is passed as one string; output and error lines reach the
		// command's callbacks through CreateCommandContext.
		await CommandHandler.ExecuteCommandAsync(new CommandInfo(cliCommand), this.CreateCommandContext(Logger), cancellationToken)
			.ConfigureAwait(false);
	}

	/// <exception cref="ExternalException"></exception>
	private async Task<string> GetCliCommandAsync(string resultFilePath, System.Version version, CancellationToken cancellationToken)
	{
		var programFilePath = await MySqlProgramEnum.MySqlDump
			.GetMySqlProgramFilePathAsync(Connection, Logger, cancellationToken).ConfigureAwait(false);

		// EnumerateProgramArguments is lazy, so an unsupported-DBMS exception surfaces here while
		// joining, before any process starts.
		var programArguments = string.Join(" ", EnumerateProgramArguments(resultFilePath, version));
		// The program path is wrapped in double quotes so a path containing spaces stays a single
		// token.
		return $"\"{programFilePath}\" {programArguments}";
	}

	/// <summary>
	/// Yields, in order, connection arguments, parameter flags, the binary-log option for Full
	/// runs, the result file and the database.
	/// </summary>
	private IEnumerable<string> EnumerateProgramArguments(string resultFilePath, System.Version version)
	{
		foreach (var cliArg in Connection.EnumerateCommonCliArguments(MySqlProgramEnum.MySqlDump, version))
		{
			yield return cliArg;
		}

		foreach (var arg in BackupParams.EnumerateCliArguments(version))
		{
			yield return arg;
		}

		//NOTE: Use logBin only for first scheduled "standard" backups.
		if (BackupContext.ScheduledBackupKinds?.Any(x => x is BackupKindEnum.Full) ?? false)
		{
			// It is recommended to use --source-data for MySQL and --master-data for MariaDB to obtain binary log file information.
			switch (BackupContext.MySqlDbms)
			{
				case MySqlDbmsEnum.MySql:
					// Example: version 8.0.26 or later yields --source-data=2, while 8.0.25 yields
					// --master-data=2; the value 2 makes mysqldump write the binary-log
					// coordinates as a commented statement.
					var argumentName = version >= new Version(8, 0, 26) ? "source-data" : "master-data";
					yield return $"--{argumentName}=2";
					break;

				case MySqlDbmsEnum.MariaDb:
					// MariaDB always gets --master-data=2, whatever the version.
					yield return "--master-data=2";
					break;

				default:
					// Because this runs inside the iterator, any other DBMS value breaks command
					// building rather than a running dump.
					throw new DevException($"Unsupported MySQL DBMS: {BackupContext.MySqlDbms}.");
			}
		}


		// The escaped value goes inside double quotes; --databases also makes mysqldump write
		// CREATE DATABASE and USE statements for the named database.
		resultFilePath = MySqlHelper.EscapeConsoleFilePathArgumentValue(resultFilePath, MySqlProgramEnum.MySqlDump);
		yield return $"--result-file=\"{resultFilePath}\"";

		var dbName = MySqlHelper.EscapeConsoleArgumentValue(BackupParams.Database.Name, MySqlProgramEnum.MySqlDump, preserveConsoleWildcard: false);
		yield return $"--databases \"{dbName}\"";
	}

	/// <summary>
	/// Calculates the hash of a SQL script containing the database schema.
	/// </summary>
	/// <exception cref="ExternalException"></exception>
	public async Task<string> CalculateDatabaseSchemaHashAsync(CancellationToken cancellationToken = default)
	{
		Logger?.LogDebug("Calculating schema hash for the \"{database}\" database.", BackupParams.Database.Name);

		// Shares the cache with the main dump, so after ExecuteAsync the version is not queried
		// again.
		_dumpAppVersion ??= await ReadAppVersionAsync(MySqlProgramEnum.MySqlDump, cancellationToken).ConfigureAwait(false);

		var programFilePath = await MySqlProgramEnum.MySqlDump
			.GetMySqlProgramFilePathAsync(Connection, Logger, cancellationToken).ConfigureAwait(false);

		// Built by hand rather than from BackupParams, so only the character set is copied and the
		// other parameter flags do not affect the schema dump.
		var sb = new StringBuilder($"\"{programFilePath}\"");

		foreach (var cliArg in Connection.EnumerateCommonCliArguments(MySqlProgramEnum.MySqlDump, _dumpAppVersion))
		{
			sb.Append(' ').Append(cliArg);
		}

		//NOTE: for maximum schema compatibility with different hosts
		if (!string.IsNullOrEmpty(BackupParams.DefaultCharacterSet))
		{
			sb.Append(' ').Append($"--default-character-set={BackupParams.DefaultCharacterSet}");
		}



		// These fixed flags limit the output to schema objects, including events and routines, and
		// leave out the dump timestamp, so an unchanged schema hashes the same on every run.
		sb.Append(' ').Append("--events=1"); //NOTE: for schema completeness
		sb.Append(' ').Append("--no-data=1"); //NOTE: we need only schema
		sb.Append(' ').Append("--routines=1"); //NOTE: for schema completeness
		sb.Append(' ').Append("--dump-date=0"); //NOTE: to avoid schema changes in comments

		// The temporary file gets a random name in the backup folder and is registered on the
		// connection's handler until it is deleted below.
		var resultFilePath = Path.Combine(BackupParams.BackupFolder, Path.GetRandomFileName());
		Connection.TemporaryObjectsHandler?.RegisterFiles(resultFilePath);
		sb.Append(' ').Append($"--result-file=\"{MySqlHelper.EscapeConsoleFilePathArgumentValue(resultFilePath, MySqlProgramEnum.MySqlDump)}\"");

		//NOTE: databases and tables names are case insensitive
		var dbName = MySqlHelper.EscapeConsoleArgumentValue(BackupParams.Database.Name, MySqlProgramEnum.MySqlDump, preserveConsoleWildcard: false);
		sb.Append(' ').Append($"--databases \"{dbName}\"");

		string result;

		try
		{
			Logger?.LogTrace("Writting \"{database}\" database schema backup into \"{filePath}\" file.", BackupParams.Database.Name, resultFilePath);
			await CommandHandler.ExecuteCommandAsync(new CommandInfo(sb.ToString()), this.CreateCommandContext(Logger), cancellationToken
			).ConfigureAwait(false);
			{
				// The stream is disposed at the end of this inner block, before the finally
				// deletes the file.
				using var fs = File.OpenRead(resultFilePath);

				var hashBytes = await SHA256.HashDataAsync(fs, cancellationToken).ConfigureAwait(false);
				// The 32-byte SHA-256 digest is turned into a hex string by HashCodeUtils.
				result = HashCodeUtils.ToHexString(hashBytes);
			}
		}
		finally
		{
			// Cleanup errors are logged and swallowed, so they neither replace an exception from
			// the dump nor discard a computed hash.
			try
			{
				if (File.Exists(resultFilePath))
				{
					Logger?.LogTrace("Deleting temporary file \"{resultFilePath}\" with \"{database}\" database schema backup.", resultFilePath, BackupParams.Database);
					File.Delete(resultFilePath);
				}

				// Unregistering runs even when the file was never created.
				Connection.TemporaryObjectsHandler?.UnregisterFiles(resultFilePath);
			}
			catch (Exception exception)
			{
				Logger?.LogError(exception, "Failed to delete temporary file \"{resultFilePath}\" with \"{database}\" database schema backup.", resultFilePath, BackupParams.Database);
			}
		}

		Logger?.LogDebug("The \"{database}\" schema hash is \"{result}\".", BackupParams.Database.Name, result);
		return result;
	}
}
