/*
 * Holds the server's default backup, data and log directories. All three must be set when the
 * object is created.
 */
namespace Tortevik.SqlBak3.App.Source.MsSql
{
	internal class MsSqlPaths
	{
		public required string DefaultBackupDirectory { get; set; }
		public required string DefaultDataDirectory { get; set; }
		public required string DefaultLogDirectory { get; set; }
	}
}
