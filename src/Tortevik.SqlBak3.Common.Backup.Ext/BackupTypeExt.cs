/*
 * Derives facts about a backup type. Its linked source type and backup kind come from
 * EnumerateEnumLinks, its object and source kind are then read off that source type, and its file
 * extensions come from a fixed switch. The link lookups demand exactly one link and turn zero or
 * several into descriptive InvalidOperationExceptions. Known types are all enum values except
 * Unknown, built once into a static array.
 */
using Tortevik.Common;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Backup.Ext;

public static class BackupTypeExt
{
	private static BackupTypeEnum[]? _knownBackupTypes;


	public static IEnumerable<BackupTypeEnum> EnumerateKnownBackupTypes()
	{
		var knownBackupTypes = _knownBackupTypes;
		// Concurrent first calls may each build an array; all of them hold the same values, so
		// whichever is stored last is kept.
		knownBackupTypes ??= _knownBackupTypes = Enum.GetValues<BackupTypeEnum>().Where(p => p != BackupTypeEnum.Unknown).ToArray();

		return knownBackupTypes;
	}

	public static SourceTypeEnum GetSourceType(this BackupTypeEnum backupType)
	{
		var span = backupType.EnumerateEnumLinks<SourceTypeEnum, BackupTypeEnum>();

		try
		{
			return span.Single();
		}
		catch (InvalidOperationException ex)
		{
			// The links are enumerated again to tell no match apart from several matches; a count
			// of one means Single failed for another reason, so the original exception is
			// rethrown.
			if (!span.Any())
			{
				throw new InvalidOperationException($"\"{backupType}\" backup type not found at \"{typeof(SourceTypeEnum)}\" type.", ex);
			}
			else if (span.Count() == 1)
			{
				throw;
			}
			else
			{
				throw new InvalidOperationException($"\"{backupType}\" backup type found more then once at \"{typeof(SourceTypeEnum)}\" type.", ex);
			}
		}
	}

	public static BackupKindEnum GetBackupKind(this BackupTypeEnum backupType)
	{
		var span = backupType.EnumerateEnumLinks<BackupKindEnum, BackupTypeEnum>();

		try
		{
			return span.Single();
		}
		catch (InvalidOperationException ex)
		{
			if (!span.Any())
			{
				throw new InvalidOperationException($"\"{backupType}\" backup type not found at \"{typeof(BackupKindEnum)}\" type.", ex);
			}
			else if (span.Count() == 1)
			{
				throw;
			}
			else
			{
				throw new InvalidOperationException($"\"{backupType}\" backup type found more then once at \"{typeof(BackupKindEnum)}\" type.", ex);
			}
		}
	}

	/// <summary>
	/// Throws as GetSourceType does when the type has no single linked source type.
	/// </summary>
	public static SourceObjectKindEnum GetObjectKind(this BackupTypeEnum backupType) => backupType.GetSourceType().GetObjectKind();

	public static SourceKindEnum GetSourceKind(this BackupTypeEnum backupType) => backupType.GetSourceType().GetSourceKind();

	public static BackupTypeEnum AssertSourceType(this BackupTypeEnum backupType, SourceTypeEnum sourceType)
	{
		// Returns the input unchanged on success so the call can be chained.
		if (backupType.GetSourceType() != sourceType) throw new ArgumentOutOfRangeException(nameof(backupType), backupType, $"\"{sourceType}\" source type expected. Current value: \"{backupType.GetSourceType()}\".");

		return backupType;
	}

	public static string GetPrimaryBackupFileExtension(this BackupTypeEnum backupType) => backupType.EnumerateBackupFileExtensions().First();

	/// <summary>
	/// An iterator: the exceptions below surface only when the sequence is enumerated, not at the
	/// call. The first value is the primary extension, so transaction logs prefer .trn over .bak.
	/// </summary>
	public static IEnumerable<string> EnumerateBackupFileExtensions(this BackupTypeEnum backupType)
	{
		switch (backupType)
		{
			case BackupTypeEnum.MSSQL_Full:
			case BackupTypeEnum.MSSQL_Full_CopyOnly:
			case BackupTypeEnum.MSSQL_Differential:
				yield return ".bak";
				break;

			case BackupTypeEnum.MSSQL_TransactionLog:
			case BackupTypeEnum.MSSQL_TransactionLog_CopyOnly:
				yield return ".trn";
				yield return ".bak";
				break;

			case BackupTypeEnum.MySql_Dump:
			case BackupTypeEnum.PgSQL_Dump:
				yield return ".sql";
				break;

			case BackupTypeEnum.MySQL_BinaryLog:
				throw new DevException("Can't get backup file extension.", new NotSupportedException($"Backup file extension for \"{backupType}\" backup type is not supported."));

			default:
				throw new DevException("Can't get backup file extension.", new ArgumentOutOfRangeException(nameof(backupType), backupType, $"Backup file extension for \"{backupType}\" backup type is not defined."));
		}
	}
}
