/*
 * Fills the backup type's display-name template: {0} receives the quoted canonical kinds joined by
 * " | ", {1} the quoted default.
 */
using Tortevik.Cli.Common;
using Tortevik.SqlBak3.App.SqlBakCli.Cli.Common;

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Converters;

/// <inheritdoc />
internal sealed class BackupKindArgConverter : CliArgumentAttributeConverter
{
	/// <inheritdoc />
	public override string? GetDisplayName(string? displayName, Type resourceType)
	{
		string s = base.GetDisplayName(displayName, resourceType);

		// Yields "\"full\" | \"differential\" | \"incremental\" | \"transaction-log\"" and
		// "\"full\"".
		string s1 = string.Format(s, string.Join(
			" | ", GetAllBackupKinds().Select(p => $"\"{p}\"")), $"\"{CliDefs.BackupKindDefs.Map[SqlBak3.Common.
			Backup.BackupKindEnum.Full][0]}\"");

		return s1;
	}

	/// <summary>
	/// Lists only canonical long names; short aliases stay out of help.
	/// </summary>
	internal static IEnumerable<string> GetAllBackupKinds()
	{
		yield return CliDefs.BackupKindDefs.Common_Full;
		yield return CliDefs.BackupKindDefs.Common_Differential;
		yield return CliDefs.BackupKindDefs.Common_Incremental;
		yield return CliDefs.BackupKindDefs.MsSql_TransactionLog;
	}
}
