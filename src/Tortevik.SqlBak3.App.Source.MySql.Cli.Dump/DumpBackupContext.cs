using System.Diagnostics.CodeAnalysis;
using Tortevik.SqlBak3.App.Source.Common;
using Tortevik.SqlBak3.App.Source.MySql.Helpers;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.TemporaryObjects;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Dump;

/// <summary>
/// Provides MySqlDump backup context.
/// </summary>
internal class DumpBackupContext
{
	/// <summary>
	/// Initializes the instance of the "DumpBackupContext" class.
	/// </summary>
	public DumpBackupContext() { }

	/// <summary>
	/// Initializes the instance of the "DumpBackupContext" class.
	/// </summary>
	[SetsRequiredMembers]
	public DumpBackupContext(ObjectBackupContext backupContext, MySqlDbmsEnum mySqlDbms)
	{
		// Job identity, notifiers and the temporary objects handler come straight from the shared
		// backup context. [SetsRequiredMembers] holds only because this constructor assigns every
		// required member (SourceId, both notifiers, MySqlDbms), so any new required property must
		// also be set here.
		JobId = backupContext.JobId;
		JobRunId = backupContext.JobRunId;
		SourceId = backupContext.SourceId;
		NotifyBackupStartedAsync = backupContext.NotifyBackupStartedAsync;
		NotifyBackupSpecificInfoAsync = backupContext.NotifyBackupSpecificInfoAsync;
		TemporaryObjectsHandler = backupContext.TemporaryObjectsHandler;
		ScheduledBackupKinds= backupContext.ScheduledBackupKinds;
		// The DBMS kind is not part of the shared context, so the caller supplies it separately.
		MySqlDbms = mySqlDbms;
	}

	/// <summary>
	/// The job id.
	/// </summary>
	public string? JobId { get; init; }

	/// <summary>
	/// The job run id.
	/// </summary>
	public string? JobRunId { get; init; }

	/// <summary>
	/// The source ID.
	/// </summary>
	public required string SourceId { get; init; }

	/// <summary>
	/// The notification delegate called every time MySQL backup has started.
	/// </summary>
	public required BackupStartedAsyncNotifier NotifyBackupStartedAsync { get; init; }

	/// <summary>
	/// The notification delegate called right after backup when backup specific information is specified.
	/// </summary>
	public required BackupSpecificInfoAsyncNotifier NotifyBackupSpecificInfoAsync { get; init; }

	/// <summary>
	/// Temporary objects handler.
	/// </summary>
	public ITemporaryObjectsHandler? TemporaryObjectsHandler { get; init; }

	/// <summary>
	/// Scheduled backup kinds.
	/// </summary>
	public BackupKindEnum[]? ScheduledBackupKinds { get; init; }

	/// <summary>
	/// MySQL DBMS type.
	/// </summary>
	public required MySqlDbmsEnum MySqlDbms { get; init; }
}
