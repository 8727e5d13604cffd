using Tortevik.Common;
using Tortevik.SqlBak3.App.Utils.Platform;

namespace Tortevik.SqlBak3.App.Source.MySql.Cli.Dump;

/// <summary>
/// The MySQL dump backup parameters.
/// </summary>
internal class DumpBackupParams
{
	/// <summary>
	/// Initializes the instance of the "DumpBackupParams" class.
	/// </summary>
	public DumpBackupParams() { }

	/// <summary>
	/// Initializes the instance of the "DumpBackupParams" class.
	/// </summary>
	public DumpBackupParams(MySqlDatabaseBackupParams backupParams)
	{
		// Only the dump options are copied here. Database and BackupFolder stay required, and
		// since this constructor lacks SetsRequiredMembers, the compiler makes callers set them in
		// an object initializer.
		IncludeColumnStatistics = backupParams.IncludeColumnStatistics;
		IncludeEvents = backupParams.IncludeEvents;
		WriteHexAsBlob = backupParams.WriteHexAsBlob;
		LockTabes = backupParams.LockTabes;
		// Lock and single-transaction settings are copied independently; this constructor does not
		// check how they combine.
		UseSingleTransaction = backupParams.UseSingleTransaction;
		// The character set is copied as given, including null.
		DefaultCharacterSet = backupParams.DefaultCharacterSet;
	}

	/// <summary>
	/// The database.
	/// </summary>
	public required MySqlDatabase Database { get; init; }

	/// <summary>
	/// The database's backup folder.
	/// </summary>
	public required string BackupFolder { get; init; }

	/// <summary>
	/// Whether to backup tables with column sid represents all
	/// columns in each table. This option is enabled by default.
	/// </summary>
	[MySqlCliArgument("column-statistics")]
	public bool? IncludeColumnStatistics { get; set; }

	/// <summary>
	/// Whether backup should include EVENT information.
	/// </summary>
	[MySqlCliArgument("events")]
	public bool? IncludeEvents { get; set; }

	/// <summary>
	/// Whether to write Hex as a BLOB instead of quoted a string.
	/// </summary>
	[MySqlCliArgument("hex-blob")]
	public bool? WriteHexAsBlob { get; set; }

	/// <summary>
	/// Whether to lock all tables for read operations while dumping them. In this case, the lock is obtained by flushing
	/// all tables with FLUSH TABLES tbl_name .... WITH READ LOCK before dumping them. The tables are locked with READ LOCAL
	/// to permit concurrent inserts in the case of MyISAM tables.
	/// </summary>
	[MySqlCliArgument("lock-tables")]
	public bool? LockTabes { get; set; }

	/// <summary>
	/// Whether to take data snapshot in transaction mode to backup a database and keep it consistent.
	/// </summary>
	[MySqlCliArgument("single-transaction")]
	public bool? UseSingleTransaction { get; set; }

	/// <summary>
	/// Gets or sets the character set to be used by the client as specified by default when the connection to the server is
	/// called. This can be useful in cases where the system character set is incorrect or LC_ALL is set to a character set
	/// that is not supported by MySQL.
	/// </summary>
	[MySqlCliArgument("default-character-set")]
	public string? DefaultCharacterSet { get; set; }
}
